// Stand-in for the string tables the parts hide their own strings in. By the user's word these
// are not decoded: each call returns a placeholder that names the id it was asked for.
public static class StringResolver
{
    public static string Lookup(int id) => $"<string {id}>";

    public static string GetString(int id) => $"<string {id}>";
}

public static class StringResources
{
    public static string GetString(int id) => $"<string {id}>";
}

public static class ConstantTable
{
    /// <summary>The id itself stands for the hidden number.</summary>
    public static int GetInt32(int id) => id;
}
