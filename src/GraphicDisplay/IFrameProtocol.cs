/*
 * Holds the command queue and the download buffer for the device link. IFrameTXItemCollection is a
 * first-in, first-out list of IFrameTXItem wrappers, each of which serialises its command from
 * offset 0. IFrameBuffer appends serialised elements and commands into one large byte array, then
 * cuts it into 256-byte DownloadPage frames for transfer.
 */
using System;
using System.Collections;
using renriren.Common;

namespace GraphicDisplay
{
    /// <summary>
    /// Items are added at the end and taken from index 0. GetTopItem and RemoveTopItem throw on an
    /// empty list, so callers check Count first.
    /// </summary>
    public class IFrameTXItemCollection : ArrayList
    {
        public new IFrameTXItem this[int index]
        {
            get { return base[index] as IFrameTXItem; }
        }

        public void Add(IFrameTXItem item)
        {
            base.Add(item);
        }

        public void RemoveTopItem()
        {
            RemoveAt(0);
        }

        public IFrameTXItem GetTopItem()
        {
            return base[0] as IFrameTXItem;
        }
    }//class IFrameTXItemCollection

    public class IFrameTXItem
    {
        public readonly byte Command ;
        public readonly int ResponseDelayInMSec;
        public readonly IFrameCommand cmd;

        /// <summary>
        /// The command code and response delay are copied from the command when it is wrapped.
        /// </summary>
        public IFrameTXItem (IFrameCommand _cmd)
	    {
            cmd = _cmd;
            Command = cmd.Command;
            ResponseDelayInMSec = cmd.ResponseDelayInMSec;
	    }

        public void GetData(byte[] buf, ref int len)
        {
            cmd.GetByteStream(buf, 0, ref len);
        }

        public override string ToString()
        {
            return cmd.ToString();
        }
        

    }

    public class IFrameBuffer
    {
        protected byte[] Buffer;
        /// <summary>
        /// Each instance allocates 20,000,000 bytes up front; Position is both the append cursor
        /// and the count of valid bytes.
        /// </summary>
        protected readonly int BufLen = 20000000;
        protected int Position = 0;

        public IFrameBuffer()
        {
            Buffer = new byte[BufLen];
        }

        /// <summary>
        /// Only rewinds the cursor; old bytes stay in place and can appear in the tail of the last
        /// page.
        /// </summary>
        public void ClearBuffer()
        {
            Position = 0;
        }

        private void readBuf(int len)
        {
            byte[] tmp = new byte[len];

            for (int i = 0; i < len; i++)
                tmp[i] = Buffer[Position + i];
        }


        /// <summary>
        /// byteCount goes in as the space left and comes back as the bytes written, which then
        /// advances Position.
        /// </summary>
        public void LoadDisplayElement(DisplayElement de)
        {
            int byteCount = BufLen - Position;
            de.GetByteStream(Buffer, Position, ref byteCount);
            Position += byteCount;

        }

        public void LoadIFrameCommand(IFrameCommand cmd)
        {
            int byteCount = BufLen - Position;
            cmd.GetByteStream(Buffer, Position, ref byteCount);
            Position += byteCount;
        }

        /// <summary>
        /// Ends the content with a LoopBackCodeItem.
        /// </summary>
        public void CompleteBuffer()
        {
            IFrameCommand loopBack = new LoopBackCodeItem();
            int byteCount = 10;
            loopBack.GetByteStream(Buffer, Position, ref byteCount);
            Position += byteCount;
        }

        //Calculate number of pages required.

        public int PageCount
        {
            // Rounds up to whole pages: Position 600 gives 2 full pages plus 88 bytes, so 3.
            get
            {
                int result = Position / DownloadPage.BufLen;
                int remain = Position % DownloadPage.BufLen;
                if (remain > 0)
                    result++;

                return result;
            }
        }

        /// <summary>
        /// True while PageCount is below 4096 times DeviceMemInMb; for 2 the limit is 8192 pages.
        /// </summary>
        public bool DoesPagesFitInDeviceMem(int DeviceMemInMb)
        {
            int pageLenInKb = (4096);
            int devMemInKb = pageLenInKb * DeviceMemInMb;
            return PageCount < devMemInKb;
        }

        /// <summary>
        /// Page index starts at byte index * 256, and index must lie between 0 and PageCount - 1.
        /// </summary>
        public DownloadPage this[int index]
        {
            get
            {
                if (PageCount <= index || index < 0 )
                    throw (new Exception("Exceed Page index"));

                int BufLocation = index * DownloadPage.BufLen;
                return new DownloadPage((ushort)index, Buffer, BufLocation);
            }
        }
    }//class IFrameBuffer
}
