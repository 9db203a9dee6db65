using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace KDMControls.Controls
{
    /// <summary>
    /// 当作按钮使用的图标：不是ButtonBase，MouseLeftButtonUp事件照常送到使用者，禁用时变淡
    /// </summary>
    public class KDMIcon : Border
    {
        public KDMIcon()
        {
            Width = 32;
            Height = 32;
            Margin = new Thickness(2);
            CornerRadius = new CornerRadius(4);
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.Gray;
            Background = Brushes.Transparent;
            Cursor = Cursors.Hand;
            IsEnabledChanged += (sender, e) => Opacity = IsEnabled ? 1.0 : 0.4;
        }
    }
}
