/*
 * Gives each request a sequence digit that counts 1 to 9, then 0, and wraps; LastSeqNumber reads
 * the last digit given out without moving it on.
 */
namespace Inventory.Db
{
    static class SequenceNumber
    {
        private static int seqNumber = 0;

        public static int SeqNumber
        {
            get
            {
                seqNumber++;
                if (seqNumber >= 10) seqNumber = 0;
                return seqNumber;
            }
        }


        public static int LastSeqNumber
        {
            get
            {
                return seqNumber;   
            }
        }
    }

}
