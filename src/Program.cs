using System;
using System.IO;
using System.Diagnostics;

namespace Ma.Game.LR
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                File.WriteAllText(@"ErrorLog.txt", "*** TanTanTanTan Error ***\r\nUnable to run game.\r\n\r\n'.NET Framework 4' or 'XNA Framework 4.0' may not be installed.\r\n\r\n" + e.ToString());
                Process.Start("notepad", @"ErrorLog.txt");
            }
        }
    }
#endif
}
