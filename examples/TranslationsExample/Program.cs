// Prints a few texts of the translation resources, in the culture given as the optional argument.
using System;
using System.Globalization;

using AndroidDeviceManager.Resources.Translations;

namespace TranslationsExample
{
	/// <summary>
	/// The example program.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Prints the texts; the optional argument is a culture name such as de-DE.
		/// </summary>
		public static void Main(string[] args)
		{
			if (args.Length > 0)
			{
				Translations.Culture = PropertyTranslations.Culture = new CultureInfo(args[0]);
			}

			Console.WriteLine(Translations.DeviceManagerDevicesWindowTitle);
			Console.WriteLine(string.Format(Translations.AvdStatusDownloadingWithPercent, 42));
			Console.WriteLine(string.Format(Translations.ConfirmAlertDeleteDeviceMessage, "pixel_5_-_api_33"));
			Console.WriteLine($"{PropertyTranslations.HW_RAM_SIZE_Abstract}: {PropertyTranslations.HW_RAM_SIZE_Description}");
			Console.WriteLine($"{PropertyTranslations.HW_LCD_DENSITY_Abstract}: {PropertyTranslations.HW_LCD_DENSITY_Description}");
		}
	}
}
