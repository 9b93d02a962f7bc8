/*
 * Holds one 256-byte flash page read from the device in a private copy, with a bounds-checked
 * indexer and a copying ToArray. The static page check limits page numbers to 0 to 9999, the range
 * that fits the four-digit index sent with the read command.
 */
using System;

namespace IXSALIA.Journal.TFD500.Communication
{

    public class TFD500FlashPage
    {

        public const int PageSize = 256;
        public const int MinFlashPage = 0;
        public const int MaxFlashPage = 9999;


        private readonly byte[] rawFlashPage;


        public TFD500FlashPage(byte[] rawFlashPage)
        {
            if (rawFlashPage == null || rawFlashPage.Length != PageSize)
            {
                throw new ArgumentException(string.Format("raw flash page is invalid (size = {0})", rawFlashPage?.Length.ToString() ?? "null"));
            }

            // Cloned so neither the caller's array nor any array returned by ToArray shares this
            // buffer; the indexer setter changes only this copy.
            this.rawFlashPage = (byte[])rawFlashPage.Clone();
        }


        public byte this[int index]
        {
            get
            {
                CheckIndexerIndex(index);
                return this.rawFlashPage[index];
            }
            set
            {
                CheckIndexerIndex(index);
                this.rawFlashPage[index] = value;
            }
        }


        public static void CheckFlashPageIndex(int pageIndex)
        {
            if (MinFlashPage > pageIndex || MaxFlashPage < pageIndex)
            {
                throw new ArgumentException(string.Format("the flash page index is invalid (is: {0}, min: {1}, max: {2})", pageIndex, MinFlashPage, MaxFlashPage));
            }
        }


        public byte[] ToArray()
        {
            return (byte[])this.rawFlashPage.Clone();
        }


        private void CheckIndexerIndex(int index)
        {
            // Valid positions are 0 to 255; any other index throws ArgumentException carrying the
            // index as its message.
            if (index < 0 || index >= PageSize)
            {
                throw new ArgumentException(index.ToString());
            }
        }

    }

}
