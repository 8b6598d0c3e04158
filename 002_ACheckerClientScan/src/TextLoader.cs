namespace ACheckerClientScan
{
    /**
     * パーソナル情報の取得クラス
     */
    public class TextLoader : SearchPersonalInfo
    {
    }
}
