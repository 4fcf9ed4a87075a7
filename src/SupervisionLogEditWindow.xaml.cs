/*
 * Edit dialog for one log item that builds a SupervisionLogEditViewModel from the item, the
 * weather choices and the project id and name, then binds to it.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist;

public partial class SupervisionLogEditWindow : Window
{ 
    public SupervisionLogEditWindow(LogItemModel item, ObservableCollection<string> weatherList, int projectId, string projectName)
    {
        InitializeComponent();

        // weatherList를 ViewModel에 함께 넘겨줍니다.
        this.DataContext = new SupervisionLogEditViewModel(item, weatherList, projectId, projectName);
    }
}
