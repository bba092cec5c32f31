using System.Windows;
using System.Windows.Threading;
using QuateRel.Resources;
using static QuateRel.Operation;

namespace QuateRel
{
    public partial class App : Application
    {
    }
}
