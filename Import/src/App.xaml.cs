using System.Windows;

namespace Import
{
    public partial class App : Application
    {
    }
}
