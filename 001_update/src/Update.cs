/*
 * Runs the update controller found in the update subfolder of the current working directory and
 * waits for it to exit. On exit code zero it empties that subfolder but keeps the folder itself.
 * Every outcome waits for a key press before closing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace update
{
    class Update
    {

        // アップデートを開始する 
        static void Main(string[] args)
        {
            Console.WriteLine("アップデートを開始します");
            string targetPath = Directory.GetCurrentDirectory();

            // The path is plain concatenation, so the segment's surrounding backslashes act as
            // separators; without the controller, nothing is launched.
            if (!File.Exists(targetPath + Constants.updatePath + Constants.updateControllerExe))
            {
                // アップデート対象なし
                Console.WriteLine("アップデート対象はありませんでした。何かキーを押して下さい・・");
                Console.ReadKey(true);
                return;
            }

            Process p = new Process();
            p.StartInfo.FileName = Path.GetFullPath(targetPath + Constants.updatePath + Constants.updateControllerExe);
            p.Start();

            // ユーザーの操作を邪魔しないように待機終了しない
            p.WaitForExit();
            // Any nonzero exit code leaves the update folder's contents in place.
            if (p.ExitCode == 0)
            {
                // ダイアログ消さないでー状態を残したい。。
                Console.WriteLine("アップデートが正常に終了しました。何かキーを押して下さい・・");
                DirectoryDelete(targetPath + Constants.updatePath);
                Console.ReadKey(true);
            }
            else
            {
                // ダイアログ消さないでー状態を残したい。。
                Console.WriteLine("アップデート中にエラーが発生しました。何かキーを押して下さい・・");
                Console.ReadKey(true);
            }
        }

        /// <summary>
        /// updateディレクトリを再帰的に消去する
        /// </summary>
        private static void DirectoryDelete(string sourcePath)
        {
            string targetPath = Directory.GetCurrentDirectory();
            foreach (string f in Directory.GetFiles(sourcePath))
            {
                // Resets attributes first, because File.Delete fails on read-only files.
                File.SetAttributes(f, FileAttributes.Normal);
                File.Delete(f);
            }

            foreach (string d in Directory.GetDirectories(sourcePath))
            {
                DirectoryDelete(d);
            }

            // Only the top-level call's path equals this string, so the update folder itself
            // survives.
            if (sourcePath != targetPath + Constants.updatePath)
            {
                // A non-recursive delete works because the loops above already emptied this
                // folder.
                Directory.Delete(sourcePath, false);
            }
        }


    }
}
