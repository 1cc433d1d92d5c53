/*
 * Pairs a file name with its modification time and supplies a comparison that orders such pairs
 * oldest first.
 */
using System;

namespace SelmeVia.Communication
{
    /// <summary>
    /// ファイル名と変更日時の情報をまとめたクラス。
    /// </summary>
    public class FileNameInfo
    {
        /// <summary>
        /// Both values are stored as given without checks, so FileName may be null.
        /// </summary>
        public FileNameInfo(string fileName, DateTime modifiedTime)
        {
            _FileName = fileName;
            _ModifiedTime = modifiedTime;
        }

        private string _FileName;
        private DateTime _ModifiedTime;

        /// <summary>
        /// ファイル名。
        /// </summary>
        public string FileName { get { return _FileName; } }
        /// <summary>
        /// ファイルの変更日時。
        /// </summary>
        public DateTime ModifiedTime { get { return _ModifiedTime; } }

        /// <summary>
        /// ファイルの変更時間で比較する。
        /// 古い順に並ぶ。
        /// </summary>
        /// <param name="file1">比較する相手のオブジェクト。</param>
        /// <param name="file2">比較対象のオブジェクト。</param>
        /// <returns>file1がfile2の前に来る場合は-1、同じ場合は0、後に来る場合は1。</returns>
        public static int CompareByTimeAsc(FileNameInfo file1, FileNameInfo file2)
        {
            // Null sorts ahead of every instance, so a list sorted with this comparison puts null
            // entries first; two nulls compare equal, and equal times give 0.
            if (file1 == null && file2 == null) return 0;
            else if (file1 == null) return -1;
            else if (file2 == null) return 1;
            else return DateTime.Compare(file1.ModifiedTime, file2.ModifiedTime);
        }
    }
}
