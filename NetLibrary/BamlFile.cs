/*
 * Plain holder of four settable strings, all null until assigned; no behavior.
 */
namespace NetLibrary
{
	public class BamlFile
	{
		public string File { get; set; }
		public string TranslationsFile { get; set; }
		public string LocalizedFile { get; set; }
		public string Error { get; set; }

		public BamlFile()
		{
		}
	}
}
