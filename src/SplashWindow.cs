/*
 * Splash window whose internal Close waits 1.5 seconds before closing.
 */
using System.Linq;
using System.Windows;

namespace XamlView
{
    /// <summary>
    /// SplashWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides Window.Close, so the delay applies only when called through a SplashWindow-typed
        /// reference.
        /// </summary>
        internal new void Close()
        {
            // A thread joining itself never finishes, so this blocks the calling thread for the
            // full 1500 ms.
            System.Threading.Thread.CurrentThread.Join(1500);
            base.Close();
        }
    }
}
