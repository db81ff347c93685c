/*
 * Copies everything in the program's own folder up into its parent folder, then runs
 * updateControllerDB.exe if it sits beside the program, and turns the outcome into the process
 * exit code. Main wraps exeUpdate so that any exception becomes exit code -1 after a key press.
 * exeUpdate calls the recursive DirectoryCopy first and exeUpdateDB second.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace updateController
{
    class UpdateController
    {
        static int Main(string[] args)
        {
            Console.WriteLine("アップデートを開始します");

            try
            {
                // Gives 0 on success, or -1 when the DB updater exits with a nonzero code.
                return exeUpdate();
            }
            catch (Exception e)
            {
                Console.WriteLine("エラーが発生しました。管理者へご連絡をお願いします。");
                Console.WriteLine(e.ToString());
                Console.ReadKey(true);

                return -1;
            }
        }

        static int exeUpdate()
        {
            var returnValue = 0;

            Console.WriteLine("フォルダ内全てコピー");

            var sourcePath = AppDomain.CurrentDomain.BaseDirectory;
            DirectoryInfo source = new DirectoryInfo(sourcePath);
            // The copy target is the parent of the program's own folder.
            DirectoryInfo destination = source.Parent;


            DirectoryCopy(sourcePath, destination.FullName);

            // The DB step runs only after every file is copied. When updateControllerDB.exe is
            // absent, it is skipped and returnValue stays 0.
            if (File.Exists(sourcePath + Constants.updateControllerDB))
            {
                returnValue = exeUpdateDB(sourcePath);
            }

            Console.WriteLine("リターン" + returnValue);


            return returnValue;

        }

        static int exeUpdateDB(string path)
        {
            var proc = new Process();

            proc.StartInfo.FileName = path + Constants.updateControllerDB;
            proc.Start();
            proc.WaitForExit();

            // Any nonzero exit code, such as 1 or 2, collapses to -1.
            if (proc.ExitCode == 0)
            {
                return 0;
            }
            else
            {
                return -1;
            }

        }

        static void DirectoryCopy(string sourcePath, string destinationPath)
        {
            DirectoryInfo sourceDirectory = new DirectoryInfo(sourcePath);
            DirectoryInfo destinationDirectory = new DirectoryInfo(destinationPath);



            //コピー先のディレクトリがなければ作成する
            if (destinationDirectory.Exists == false)
            {
                destinationDirectory.Create();
                destinationDirectory.Refresh();
                // Refresh reloads the new directory's state before its attributes are set to match
                // the source.
                destinationDirectory.Attributes = sourceDirectory.Attributes;
            }

            //ファイルのコピー
            foreach (FileInfo fileInfo in sourceDirectory.GetFiles())
            {
                // Both updater executables are skipped at every level, because this name check
                // runs in each recursive call.
                if (fileInfo.Name != "updateController.exe" && fileInfo.Name != "updateControllerDB.exe")
                {
                    Console.WriteLine(fileInfo.Name);
                    //同じファイルが存在していたら、常に上書きする
                    fileInfo.CopyTo(destinationDirectory.FullName + "\\" + fileInfo.Name, true);
                }
            }

            //ディレクトリのコピー（再帰を使う）
            foreach (DirectoryInfo directoryInfo in sourceDirectory.GetDirectories())
            {
                // Each subfolder goes into a same-named folder under the destination, which the
                // recursive call creates if needed.
                DirectoryCopy(directoryInfo.FullName, destinationDirectory.FullName + "\\" + directoryInfo.Name);
            }
        }
    }

    static class Constants
    {

        public const string aplDBExe = "apl4Eformths.exe";
        public const string updateControllerDB = "\\updateControllerDB.exe";
    }
}
