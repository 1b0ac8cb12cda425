/*
 * Kinds of content: unknown, video, 3D model or web page.
 */
namespace belvevik
{
	public enum ContentType
	{
		UNKNOWN,
		VIDEO,
		_3D,
		WEB
	}
}
