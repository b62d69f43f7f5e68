/*
 * WPF binding rule that rejects empty input.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class RequiredValidationRule : ValidationRule
{
	public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
	{
		var result = new ValidationResult(true, null);
		// Null becomes an empty string, so a missing value fails the check instead of throwing.
		value ??= string.Empty;

		if (value.ToString()!.Length <= 0)
			result = new ValidationResult(false, "This field is required!");

		return result;
	}
}
