/*
 * Internal enums for anchor positions and the width/height dimension choice.
 */
namespace ImageSizing
{
	#region Enums
	internal enum AnchorPosition: int { Top, Center, Bottom, Left, Right };
	internal enum Dimensions { Width, Height };
	#endregion
}
