using System;
using System.IO;

namespace KDMUtils
{
    /// <summary>
    /// 日志：每条记录带时间和级别，追加到程序目录下的日志文件
    /// </summary>
    public class KDMLogger
    {
        private static KDMLogger _instance;

        public static KDMLogger Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new KDMLogger();
                }
                return _instance;
            }
        }

        public string LogFile { get; private set; }

        private KDMLogger()
        {
            LogFile = GlobleParam.APP_PATH + "KDM.log";
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        private void Write(string level, string message)
        {
            File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
        }
    }
}
