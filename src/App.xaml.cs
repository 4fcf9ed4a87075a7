using System.Windows;

namespace Chicklist
{
    public partial class App : Application
    {
    }
}
