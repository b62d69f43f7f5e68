using System.Text;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

/// <summary>
/// Decodes the Exchange password that timelines saved by older versions keep.
/// </summary>
public interface IPasswordEncoding
{
    string DecryptPassword(string encryptedPassword);
}

/// <summary>
/// The saved password is the base64 of its UTF-8 bytes.
/// </summary>
public class PasswordEncoding : IPasswordEncoding
{
    public string DecryptPassword(string encryptedPassword) => Encoding.UTF8.GetString(Convert.FromBase64String(encryptedPassword));
}
