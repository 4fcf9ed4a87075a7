/*
 * Maps an integer IsCompliant value to the checked state of one option, and back again; the
 * binding parameter gives that option's integer and must be non-null integer text.
 */
using System;
using System.Windows.Data;

namespace Chicklist.Data
{
    /// IsCompliant ↔ 比較參數
    public class CompliantToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a boxed int, such as null, counts as 0, so the option whose
            // parameter is 0 shows as checked.
            int compliantValue = value is int i ? i : 0;   // 預設 0
            int targetValue = int.Parse(parameter.ToString()!);

            return compliantValue == targetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isChecked = (bool)value;
            // When an option unchecks because another one was checked, returning DoNothing leaves
            // in the source the value of the option that is now checked.
            int target = int.Parse(parameter.ToString()!);

            // 取消勾選則忽略
            return isChecked ? target : Binding.DoNothing;
        }
    }


}
