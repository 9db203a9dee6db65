using System;
using System.Linq;
using System.Windows.Controls;

namespace KDMControls.Controls
{
    /// <summary>
    /// 时间选择（时:分），文本形式为“HH:mm”，未选择时为空
    /// </summary>
    public class TimeControl : StackPanel
    {
        private ComboBox cmbHour = new ComboBox { Width = 50, ItemsSource = Enumerable.Range(0, 24).Select(i => i.ToString("00")).ToList() };
        private ComboBox cmbMinute = new ComboBox { Width = 50, ItemsSource = Enumerable.Range(0, 60).Select(i => i.ToString("00")).ToList() };

        public TimeControl()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(cmbHour);
            Children.Add(new Label { Content = ":" });
            Children.Add(cmbMinute);
        }

        public string GetTime()
        {
            if (cmbHour.SelectedItem == null)
            {
                return string.Empty;
            }
            return string.Format("{0}:{1}", cmbHour.SelectedItem, cmbMinute.SelectedItem ?? "00");
        }

        /// <summary>
        /// 显示“HH:mm”形式的时间；空的或无法识别的文本清空选择
        /// </summary>
        public void SetTime(string time)
        {
            TimeSpan value;
            if (!string.IsNullOrEmpty(time) && TimeSpan.TryParse(time, out value) && value.Days == 0)
            {
                cmbHour.SelectedIndex = value.Hours;
                cmbMinute.SelectedIndex = value.Minutes;
            }
            else
            {
                cmbHour.SelectedIndex = -1;
                cmbMinute.SelectedIndex = -1;
            }
        }
    }
}
