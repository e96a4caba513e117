using System;

namespace CyriLio.Interfaces;

/// <summary>
/// One comment as CommentList shows it: author picture, author, when it came in, and the text.
/// </summary>
public interface IComment
{
    string ImageSource { get; }
    string Title { get; }
    DateTime CommentReceivedDate { get; }
    string Comment { get; }
}
