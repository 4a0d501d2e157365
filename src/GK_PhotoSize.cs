/// <summary>
/// Two photo sizes: the small size is 0 and the normal size is 1.
/// </summary>
public enum GK_PhotoSize
{
	GKPhotoSizeSmall = 0,
	GKPhotoSizeNormal = 1
}
