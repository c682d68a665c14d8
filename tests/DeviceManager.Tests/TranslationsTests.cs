/*
 * Checks that every public static string property of Translations and PropertyTranslations yields
 * non-empty text, and that a culture with no translations returns the neutral texts.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;

using AndroidDeviceManager.Resources.Translations;
using Xunit;

namespace DeviceManager.Tests
{
	public class TranslationsTests
	{
		[Fact]
		public void EveryTextPropertyReturnsText()
		{
			// Names each empty text as Type.Property, so a failure lists them all.
			var missing = new[] { typeof(Translations), typeof(PropertyTranslations) }
				.SelectMany(type => type.GetProperties(BindingFlags.Public | BindingFlags.Static))
				.Where(property => property.PropertyType == typeof(string) && string.IsNullOrEmpty((string)property.GetValue(null)))
				.Select(property => property.DeclaringType.Name + "." + property.Name);

			Assert.Empty(missing);
		}

		[Fact]
		public void CultureWithoutTranslationsFallsBackToNeutralTexts()
		{
			var neutral = Translations.DeviceManagerDevicesWindowTitle;
			var neutralProperty = PropertyTranslations.HW_RAM_SIZE_Abstract;
			Translations.Culture = PropertyTranslations.Culture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(neutral, Translations.DeviceManagerDevicesWindowTitle);
				Assert.Equal(neutralProperty, PropertyTranslations.HW_RAM_SIZE_Abstract);
			}
			finally
			{
				// Culture is static and shared by every test, so it is reset to null even when an
				// assertion fails.
				Translations.Culture = PropertyTranslations.Culture = null;
			}
		}
	}
}
