using System.Windows;

namespace KDMControls.Controls
{
    /// <summary>
    /// 消息框：只有确定按钮时返回true，否则询问是/否，选“是”返回true
    /// </summary>
    public class KDMMessageInfo
    {
        private static KDMMessageInfo _instance;

        public static KDMMessageInfo Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new KDMMessageInfo();
                }
                return _instance;
            }
        }

        private KDMMessageInfo()
        {
        }

        public bool Show(string title, string message, bool onlyOk)
        {
            if (onlyOk)
            {
                MessageBox.Show(message, title, MessageBoxButton.OK);
                return true;
            }
            return MessageBox.Show(message, title, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }
    }
}
