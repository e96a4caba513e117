namespace CyriLio.Enums;

/// <summary>
/// The two tabs of the session page: the index list and the tree.
/// </summary>
public enum IndexTreeTabType
{
    Index,
    Tree
}
