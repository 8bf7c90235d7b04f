namespace SelreRex
{
	namespace Log
	{
		/// <summary>
		/// Appends error lines to log/error.log under the program's base directory.
		/// </summary>
		public class LogHelper
		{
			public static void Error(string message)
			{
				string folder = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "log");
				System.IO.Directory.CreateDirectory(folder);
				string line = string.Format("{0} ERROR {1}{2}", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message, System.Environment.NewLine);
				System.IO.File.AppendAllText(System.IO.Path.Combine(folder, "error.log"), line, System.Text.Encoding.UTF8);
			}
		}
	}
}
