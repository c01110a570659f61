/*
 * Config directory path, relative to the working directory, giving "./config".
 */
using System.IO;

public class Constants
{
	public static readonly string CONFIG_DIR = Path.Combine("./", "config");
}
