namespace KDMUtils
{
    /// <summary>
    /// 保存语音朗读（TTS）的音量和语速
    /// </summary>
    public class MessageListener
    {
        private static MessageListener _instance;

        public static MessageListener Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MessageListener();
                }
                return _instance;
            }
        }

        public int TTSVolume { get; private set; }

        public int TTSRate { get; private set; }

        private MessageListener()
        {
        }

        public void SetTTSProperty(int volume, int rate)
        {
            TTSVolume = volume;
            TTSRate = rate;
        }
    }
}
