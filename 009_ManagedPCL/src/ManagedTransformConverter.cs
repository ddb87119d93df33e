using System.Windows.Media.Media3D;

/// <summary>
/// Class to convert a .Net Media matrix into one that is similar to a "Ton" style transform
/// where row[0] of the translation is really col[3] of the transform matrix 
/// (or equivalent -- as we convert the matrices back and forth several times)
/// there can be a screwed up transpose.
/// </summary>
class ManagedTransformConverter
{
}
