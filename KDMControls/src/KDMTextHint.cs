using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace KDMControls.Controls
{
    /// <summary>
    /// 短暂显示一行提示文字，然后自动关闭
    /// </summary>
    public class KDMTextHint
    {
        private static KDMTextHint _instance;

        public static KDMTextHint Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new KDMTextHint();
                }
                return _instance;
            }
        }

        private KDMTextHint()
        {
        }

        public void ShowHint(string text, double fontSize, double width, Color color)
        {
            Window hint = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Width = width,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new TextBlock
                {
                    Text = text,
                    FontSize = fontSize,
                    Foreground = new SolidColorBrush(color),
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center
                }
            };

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                hint.Close();
            };
            hint.Show();
            timer.Start();
        }
    }
}
