/*
 * Log window code-behind with no logic; its data context is not set here.
 */
using System.Windows;
using System.Windows.Controls;
using Chicklist.Models;

namespace Chicklist;

public partial class SupervisionLogWindow : Window
{
    public SupervisionLogWindow()
    {
        InitializeComponent();
    }
}
