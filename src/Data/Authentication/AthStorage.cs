namespace ParkingGIS.Data.Authentication
{
    public static class AthStorage
    {
        public static async Task SaveTokenAsync(string token)
        {
#if ANDROID
    var context = Android.App.Application.Context;
    var prefs = context.GetSharedPreferences("my_secure_prefs", Android.Content.FileCreationMode.Private);
    prefs.Edit().PutString("auth_token", token).Apply();
#else
            await SecureStorage.SetAsync("auth_token", token);
#endif
        }      
       
        public static async Task<string> GetTokenAsync()
        {
#if ANDROID
            var context = Android.App.Application.Context;
            var prefs = context.GetSharedPreferences("my_secure_prefs", Android.Content.FileCreationMode.Private);
            return prefs.GetString("auth_token", null);
#else
    return await SecureStorage.GetAsync("auth_token");
#endif
        }    
       
        public static void RemoveToken()
        {
#if ANDROID
            var context = Android.App.Application.Context;
            var prefs = context.GetSharedPreferences("my_secure_prefs", Android.Content.FileCreationMode.Private);
            prefs.Edit().Remove("auth_token").Apply();
#else
            SecureStorage.Remove("auth_token");
#endif
        }
    }
}
