/*
 * Only SkyCondition raises change notifications; IsSelected, WeatherId and IsDeleted are plain
 * properties, so bound views don't refresh when code changes them.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Models
{
    public partial class WeatherInfoModel : ObservableObject
    {
        [ObservableProperty]
        private string _skyCondition;

        public bool IsSelected { get; set; }

        public int WeatherId { get; set; }

        public int IsDeleted { get; set; }
    }
}
