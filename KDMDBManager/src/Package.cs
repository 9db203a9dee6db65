#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;

using SevenZip;
using KDMUtils;
using System.Data.SQLite;

#endregion

namespace KDMDBManager
{
    /// <summary>
    /// 对package文件格式支持
    /// </summary>
    public class Package
    {
        /// <summary>
        /// One Element table row: offset and length locate the resource's bytes inside the file
        /// named by pack, which sits under GlobleParam.DataPath.
        /// </summary>
        public class MediaInfo
        {
            public string pack;
            public string eid;
            public string type;
            public int offset;
            public int length;
            public int comp_flag;    // 0, no comppress,1 for 7za
        }

        /// <summary>
        /// 光标资源表
        /// </summary>
        static Dictionary<string, Cursor> CursorValues = new Dictionary<string, Cursor>();

        #region 私有方法
        /// <summary>
        /// 创建一个实例
        /// </summary>
        private Package()
        {
        }
        #endregion 

        /// <summary>
        /// 按id从package中抽取媒体资源，以内存流返回
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static MemoryStream GetStream(string id)
        {
            try
            {
                // Anything that is not a GUID is treated as a file path and skips the element
                // database entirely.
                if (!KDMUtil.IsGUID(id))
                {
                    using (FileStream fs = new FileStream(id, FileMode.Open, FileAccess.Read))
                    {
                        // Copies the whole file into memory, so the returned stream stays usable
                        // after the using block closes the file.
                        byte[] content = new byte[fs.Length];

                        fs.Seek(0, SeekOrigin.Begin);
                        fs.Read(content, 0, (int)fs.Length);

                        fs.Close();
                        return new MemoryStream(content);    
                    }
                }

                // A GUID with no Element row is logged at Info level and yields null.
                MediaInfo info = GetElementInfo(id);
                if (info == null)
                {
                    KDMLogger.Instance.Info(string.Format("没有资源ID{0}", id));
                    return null;
                }

                MemoryStream retval = null;
                // pack is appended to DataPath with no separator added, so DataPath must already
                // end with one.
                using (FileStream fs = new FileStream(GlobleParam.DataPath + info.pack, FileMode.Open, FileAccess.Read))
                {
                    // Reads only length bytes starting at offset: offset 4096 with length 1000
                    // reads bytes 4096 to 5095 of the pack file.
                    byte[] content = new byte[info.length];
                    fs.Seek(info.offset, SeekOrigin.Begin);
                    fs.Read(content, 0, info.length);

                    // A flag of 1 marks the range as 7z-compressed data; every other value returns
                    // the bytes as stored.
                    switch(info.comp_flag)
                    {
                        case 1:
                            // 使用7za压缩
                            MemoryStream ms = new MemoryStream(content);
                            retval = new MemoryStream();

                            SevenZipExtractor.DecompressStream(ms, retval, Convert.ToInt32(ms.Length), null);
                            // DecompressStream leaves the position at the end of the output, so it
                            // is rewound for the caller to read from the start.
                            retval.Seek(0, SeekOrigin.Begin);
                            break;
                        default:
                            // 无压缩
                            retval = new MemoryStream(content);
                            break;
                    }

                    fs.Close();
                }

                return retval;
            }
            catch (Exception ex)
            {
                // Any failure in file access, lookup or decompression is logged and turned into a
                // null result.
                KDMLogger.Instance.Error(ex.Message);                
            }

            return null;
        }


        /// <summary>
        /// 按id从package中抽取媒体资源，以BitmapSource返回
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static BitmapSource GetImage(string id)
        {
            try
            {
                if (id.StartsWith("pack://"))
                {
                    return new BitmapImage(new Uri(id));
                }
                else
                {
                    using (MemoryStream ms = GetStream(id))
                    {
                        if (ms != null)
                        {
                            // OnLoad decodes every pixel during Create. This is required because
                            // the using block disposes ms as soon as Create returns.
                            return BitmapFrame.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }

            // Reached when GetStream gave null or any step above threw. The fallback is
            // NoImage.jpg from the KDMUtils assembly, and null is returned only if even that
            // fails.
            try
            {
                return new BitmapImage(new Uri("pack://application:,,,/KDMUtils;component/Images/NoImage.jpg"));
            }
            catch (Exception)
            {
                
            }

            return null;
        }

        /// <summary>
        /// Formats the id into the QueryElementInfo text and reads the first matching row. Indexes
        /// 0 to 4 follow that SELECT's order: pack, type, offset, length, comp_flag. Returns null
        /// when the query fails or no row matches.
        /// </summary>
        static MediaInfo GetElementInfo(string id)
        {
            string sql = string.Format(DBManager.GetSQL("QueryElementInfo"), id);

            using (SQLiteDataReader reader = DBManager.QueryElementDB(sql))
            {
                if (reader != null && reader.Read())
                {
                    return new MediaInfo
                               {
                                   eid = id,
                                   pack = reader.GetString(0),
                                   type = reader.GetString(1),
                                   offset = reader.GetInt32(2),
                                   length = reader.GetInt32(3),
                                   comp_flag = reader.GetInt32(4)
                               };

                }
            }

            return null;
        }

        /// <summary>
        /// Extracts cursor_file from an archive the caller has already opened, builds a Cursor from
        /// the bytes, and stores it under name, replacing any earlier cursor with that name.
        /// </summary>
        public static void AddCursor(string name, SevenZipExtractor extrator, string cursor_file)
        {
            try
            {
                Stream ms = new MemoryStream();
                extrator.ExtractFile(cursor_file, ms);
                ms.Seek(0, SeekOrigin.Begin);
                
                Cursor cursor = new Cursor(ms);
                if (cursor != null)
                {
                    CursorValues[name] = cursor;
                    return;
                }

            }
            catch(Exception)
            {
                
            }

            // Reached only after an exception, in which case the table is left unchanged and the
            // failure is logged at Info level.
            KDMLogger.Instance.Info(string.Format("光标{0}不存在,添加失败", name));            
        }
        

        /// <summary>
        /// 从库根目录下的压缩包里获取图片
        /// </summary>
        /// <param name="pack_name"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static BitmapSource GetPackImage(string pack_name, string path)
        {
            try
            {
                // The stream is not disposed here; OnLoad still makes Create decode the whole
                // image before returning.
                MemoryStream ms = GetPackStream(pack_name, path);
                if (ms != null)
                {
                    return BitmapFrame.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                }
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error("加载数据发生错误：" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// 从库根目录下的压缩包里获取文件流
        /// </summary>
        /// <param name="pack_name"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static MemoryStream GetPackStream(string pack_name, string path)
        {
            try
            {
                // pack_name is used exactly as given, not combined with DataPath, and the archive
                // is closed again when the using block ends.
                using (SevenZipExtractor szip = new SevenZipExtractor(pack_name, "PACKAGE_PASSWORD_PLACEHOLDER"))
                {
                    MemoryStream ms = new MemoryStream();
                    szip.ExtractFile(path, ms);
                    // Rewinds the extracted bytes so the caller reads from the start; the
                    // MemoryStream outlives the extractor.
                    ms.Position = 0;
                    return ms;
                }
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error("加载数据发生错误：" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Looks up a cursor stored by AddCursor under the given name.
        /// </summary>
        public static Cursor GetCursor(string name)
        {
            if (CursorValues.ContainsKey(name))
            {
                return CursorValues[name];
            }

            // Unknown names fall back to the current Mouse.OverrideCursor, which can be null.
            return Mouse.OverrideCursor;
        }
    }
}
