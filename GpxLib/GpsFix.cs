/*
 * Enumerates GPS fix kinds; ToXmlString drops the underscore, so _2d is written as 2d.
 */
namespace GpxLib
{
	public enum GpsFix
	{
		none, _2d, _3d, dgps, pps
	}
}
