using System.Windows;

namespace IxneLio
{
    public partial class App : Application
    {
    }
}
