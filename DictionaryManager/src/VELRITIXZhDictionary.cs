/*
 * Plain-text counterpart of the English dictionary. The Detail column is read and written as-is,
 * without 7-Zip, and lookups have no stemming and no full-dictionary fallback. GetItem lowercases
 * and trims the query, and GetNormalItem compares Lang with "=" and no lower(). AddItem uses
 * GetItem to choose between an insert and, after the user agrees, ModifyItem.
 */
using System;
using System.Text;

using System.Windows.Controls;
using System.Windows;

using SevenZip;
using KDMDBManager;
using KDMUtils;
using System.Data.SQLite;


namespace DictionaryManager
{
    internal class VELRITIXZhDictionary
    {
        private DBOper db_dict;
        /// <summary>
        /// Formatted into each statement; the constructor sets it to "Dict".
        /// </summary>
        public string DictTable { get; set; }
        internal VELRITIXZhDictionary(string db_file)
        {
            db_dict = new DBOper(GlobleParam.DataPath + db_file);
            DictTable = "Dict";
        }

        /// <summary>
        /// 把词典中所有词条填充到列表中
        /// </summary>
        /// <param name="lv">词典列表框控件</param>
        public void FillList(ListView lv)
        {
            // Appends all rows to lv.Items as stored text, without clearing the list first. On
            // error a message box is shown and the rows already added remain.
            string sql = string.Format("SELECT id, Lang,Detail FROM {0};", DictTable);

            try
            {
                using (var reader = db_dict.ExecuteReader(sql))
                {
                    while (reader.Read())
                    {
                        lv.Items.Add(new KDMControls.Controls.WordItem
                        {
                            id = reader.GetInt32(0),
                            word = DBManager.GetString(reader, 1),
                            detail = DBManager.GetString(reader, 2)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取词条失败：" + ex.Message);
            }
        }


        public KDMControls.Controls.WordItem GetItem(string lang)
        {
            // A null lang throws here; a blank one returns null.
            string word = lang.ToLower().Trim();
            if (string.IsNullOrEmpty(word))
            {
                return null;
            }

            return GetNormalItem(word);
        }

        /// <summary>
        /// 在本词典中获取词条
        /// </summary>
        /// <param name="word">要查询的词条原词，所有字母都是小写</param>
        /// <returns>返回查询到的词条对象</returns>
        private KDMControls.Controls.WordItem GetNormalItem(string word)
        {
            //获取单词完整的信息
            string sql = string.Format("SELECT id, Lang, Detail FROM {0} WHERE Lang=@word", DictTable);

            // The returned word is the lowercased query, not the stored Lang value. Only the first
            // row is used, and failures are logged and give null.
            try
            {
                using (var reader = db_dict.ExecuteReader(sql, new SQLiteParameter[] { new SQLiteParameter("@word", word) }))
                {
                    if (reader.Read())
                    {
                        return new KDMControls.Controls.WordItem
                        {
                            id = reader.GetInt32(0),
                            detail = DBManager.GetString(reader, 2),
                            word = word
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error("查询词条失败：" + ex.Message);
            }

            return null;

        }

        /// <summary>
        /// 向词典中添加词条，如果已经存在，则询问是否更新词条
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(KDMControls.Controls.WordItem item)
        {
            if (db_dict == null)
            {
                return;
            }

            // Unlike the English AddItem, this lookup goes through GetItem, so the word is trimmed
            // and lowercased first and a blank word finds nothing.
            KDMControls.Controls.WordItem wordItem = GetItem(item.word);
            if (wordItem != null)
            {
                item.id = wordItem.id;
            }

            // -1 means a new entry; any other id leads to the update prompt.
            if (item.id == -1)
            {
                string sql = string.Format("INSERT INTO {0}(Lang,Detail) VALUES(@word,@detail);", DictTable);

                try
                {
                    db_dict.ExecuteNonQuery(sql, new SQLiteParameter[]
                    {
                        new SQLiteParameter("@word", item.word),
                        new SQLiteParameter("@detail", item.detail)
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("插入词条失败：" + ex.Message);
                }
            }
            else
            {
                if (MessageBox.Show("插入的词条已经存在，是否需要更新？", "词条已经存在", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ModifyItem(item);
                }
            }
        }

        /// <summary>
        /// Rewrites the word and detail of the row with a matching id; if no row has that id,
        /// nothing changes.
        /// </summary>
        public void ModifyItem(KDMControls.Controls.WordItem item)
        {
            string sql = string.Format("UPDATE {0} SET Lang=@word,Detail=@detail WHERE id=@id;", DictTable);

            try
            {
                db_dict.ExecuteNonQuery(sql, new SQLiteParameter[]
                {
                    new SQLiteParameter("@word", item.word),
                    new SQLiteParameter("@detail", item.detail),
                    new SQLiteParameter("@id", item.id)
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("更新词条失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 删除词条
        /// </summary>
        /// <param name="item"></param>
        public void DeleteItem(KDMControls.Controls.WordItem item)
        {
            // Deletes by integer id; an unknown id removes nothing.
            string sql = string.Format("DELETE FROM {0} WHERE id={1};", DictTable, item.id);
            try
            {
                db_dict.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show("删除词条失败：" + ex.Message);
            }
        }
    }
}
