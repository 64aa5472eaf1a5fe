/// <summary>
/// Holds a private static BuildAllAssetBundles method with an empty body.
/// </summary>
public class CreateAssetBundles {
    private static void BuildAllAssetBundles () { }
}
