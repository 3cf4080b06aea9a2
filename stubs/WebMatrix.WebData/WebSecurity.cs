namespace WebMatrix.WebData { public static class WebSecurity { public static int CurrentUserId => -1; public static void InitializeDatabaseConnection(string c, string t, string i, string n, bool autoCreateTables) {} } }
namespace WebMatrix.WebData { public static partial class WebSecurity2 { } }
