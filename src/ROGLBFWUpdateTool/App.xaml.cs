using System.Windows;

namespace ROGLBFWUpdateTool
{
    public partial class App : Application
    {
    }
}
