/*
 * Declares the delegate type for handlers receiving a sender and OnPathSelectedEventArgs.
 */
namespace Mapper
{
    public delegate void OnPathSelectedHandler(object sender, OnPathSelectedEventArgs e);
   
}
