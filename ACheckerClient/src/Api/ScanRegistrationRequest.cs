namespace ACheckerClient.Api
{
    /// <summary>
    /// scan_registration に送るスキャン結果。項目は ScanRegistrationData と同じで、
    /// スキャナーの cache.txt (ScanCacheData) をそのまま読み込めます。
    /// </summary>
    public class ScanRegistrationRequest : ScanRegistrationData
    {
    }
}
