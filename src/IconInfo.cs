/// <summary>
/// An icon to show: the NGUI atlas it is in and its sprite name.
/// </summary>
public class IconInfo
{
    public string Atlas;
    public string Icon;

    public IconInfo(string atlas, string icon)
    {
        Atlas = atlas;
        Icon = icon;
    }
}
