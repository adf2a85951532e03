/*
 * Converts between a comments byte block and text, reading up to the first zero byte and writing a
 * new 1024-byte block.
 */
using System;
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    public static class CommentsReader
    {
        public static string GetComments(byte[] array)
        {
            int commentLength = array.Length;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == 0)
                {
                    commentLength = i;
                    break;
                }
            }

            // An empty array or a leading zero byte yields an empty string.
            if(commentLength==0)
                return string.Empty;

            byte[] comment = new byte[commentLength];
            Buffer.BlockCopy(array, 0, comment, 0, comment.Length);

            return ByteHelpers.GetString(comment);
        }

        public static byte[] SetComments(byte[] array, string comments)
        {
            // Text past 1024 characters is dropped. The passed array is not used; a new 1024-byte
            // block goes to ByteHelpers.SetString, and its result is returned.
            if(comments.Length > 1024)
                comments = comments.Substring(0, 1024);
            
            byte[] commentByteArray = new byte[1024];
            commentByteArray = ByteHelpers.SetString(commentByteArray, 0, comments.Length, comments);

            return commentByteArray;
        }
    }
}
