/*
 * Records an AVI file with one video stream of whole images and one PCM audio stream, written
 * straight to a FileStream. init builds fresh state, fills the audio format, creates the file and
 * calls AviOpen. AviOpen writes a fixed-layout header whose counts start at initial values and
 * then opens the movi list. getImage and getAudio append chunks through receiveImage and
 * receiveAudio to AviWriteVideo and AviWriteAudio, which also add a 16-byte entry to an in-memory
 * index. Close stamps the end time and calls AviClose, which appends idx1, rewrites counts and
 * rates at fixed byte offsets and closes the stream. All of this state lives in avi_info and the
 * objects it references, so the order must be init, any getImage/getAudio calls, then Close.
 */
using System;
namespace AiBallAPI
{
    /// <summary>
    /// One instance can record several files in turn: each init replaces avi_info with a new
    /// AVI_INFO, so the counters and the index start empty for every file.
    /// </summary>
    class AviRecord
	{
		/// <summary>
		/// Frame size written into the main header and the video format; init sets it to 640×480
		/// before AviOpen reads it.
		/// </summary>
		private int m_pheight;
		private int m_pwidth;
		
		/// <summary>
		/// True until the first image after init, so that image is written once without comparing
		/// against m_ImgCounter, which may still hold the last index of an earlier recording.
		/// </summary>
		private bool m_BeginRecImgFlag = true;
		/// <summary>
		/// Index of the last image passed to getImage; the gap to the next index is measured from
		/// it.
		/// </summary>
		private int m_ImgCounter;
		
		/// <summary>
		/// Path given to init; the file there is created or replaced.
		/// </summary>
		private String m_filename;
		
		/// <summary>
		/// Stream position sampled after each getImage or getAudio call, so getCurrentRecordSize
		/// can report progress without touching the stream; it does not include the idx1 chunk that
		/// AviClose appends.
		/// </summary>
		private long m_fileSize;

		/// <summary>
		/// Null until init runs, and every method except getCurrentRecordSize reads it, so init
		/// must come first.
		/// </summary>
		private AviRecord.AVI_INFO avi_info;
		
		
		/// <summary>
		/// Creates no file and sets nothing; init does all setup.
		/// </summary>
		public AviRecord()
		{
		}
		
		/// <summary>
		/// Splits a buffer into chunks of at most GlobalConfig.MAX_AUDIO_BUF_LEN bytes and writes
		/// each one as a separate audio chunk. For example, a buffer 2.5 times that limit becomes
		/// two full chunks followed by a half chunk. An empty buffer writes nothing.
		/// </summary>
		private void  receiveAudio(sbyte[] audioData)
		{
			int i = 0;
			int audioDataLength = audioData.Length;
			
			while (i < audioDataLength)
			{
				// Skips the rest of the buffer when the index has no room for another 16-byte
				// entry, so no chunk is written without an index entry.
				if (avi_info.mp4.m_idxSizeWrited + 16 > avi_info.mp4.m_idxBuf.Length)
					return ;
				
				int length;
				
				// Takes a full chunk while at least MAX_AUDIO_BUF_LEN bytes remain and otherwise
				// takes the remainder, so i lands exactly on audioDataLength and the loop ends.
				if ((i + GlobalConfig.MAX_AUDIO_BUF_LEN) <= audioDataLength)
				{
					length = GlobalConfig.MAX_AUDIO_BUF_LEN;
				}
				else
				{
					length = audioDataLength - i;
				}
				
				// The chunk length, not the buffer length, is passed on. AviWriteAudio writes that
				// many bytes and adds them to the audio length.
				this.AviWriteAudio(audioData.SubArray(i, length), length);
				i += length;
			}
		}
		
		/***********************************************************
		* Function 判断两帧的间隔
		*
		* @param  int iBegin 帧1
		*         int iEnd 帧2
		* @return 帧数
		* ***********************************************************/
		private int distanceFrame(int iBegin, int iEnd)
		{
			// An end index smaller than the begin index is treated as a counter that wrapped at
			// 10000. For example, 9998 to 2 gives 2 + 10000 - 9998 = 4. Equal indexes give 0.
			int iRet;
			
			if (iEnd < iBegin) //帧计数器溢出清零
				iRet = iEnd + 10000 - iBegin;
			else //连续情况
				iRet = iEnd - iBegin;
			
			return iRet;
		}
		
		/// <summary>
		/// Writes resetAudioBufferCount × 16160 zero bytes ahead of the real audio, then the audio
		/// itself, both split into chunks by receiveAudio, and then samples the file size. For
		/// example, a count of 2 inserts 32320 zero bytes. A count of zero or less inserts nothing.
		/// </summary>
		public void  getAudio(sbyte[] audioData, int resetAudioBufferCount)
		{
			int audioDataLength = audioData.Length;
			
			if (resetAudioBufferCount > 0)
			{
				{
					// A freshly allocated array is all zeros, so the inserted audio consists of
					// zero-valued samples.
					sbyte[] emptyAudioData = new sbyte[resetAudioBufferCount * 16160];
					receiveAudio(emptyAudioData);
				}
			}
			
			receiveAudio(audioData);
			
			// Sampled once, after both writes have finished.
			m_fileSize = this.avi_info.fd.Position;
		}
		
		/// <summary>
		/// Writes one image as a single video chunk, but only while the index buffer has room for
		/// one more 16-byte entry. When the index is full the image is dropped without a write, so
		/// each chunk written through here has its index entry.
		/// </summary>
		public void  receiveImage(byte[] imgData)
		{
			int imgLen = imgData.Length;
			
			if (this.avi_info.mp4.m_idxSizeWrited + 16 > this.avi_info.mp4.m_idxBuf.Length)
				return ;
			
			AviWriteVideo(imgData, imgData.Length);
		}
		
		/// <summary>
		/// Fills gaps in the image index by repeating the current image. With a previous index of 5
		/// and imgIndex 8, distanceFrame gives 3, so two copies are written before the image
		/// itself, three chunks in all. Equal indexes give -1 copies, and the image is written
		/// once. A lower index is taken as a wrap: 9998 then 2 gives 4, so three copies and the
		/// image.
		/// </summary>
		public void  getImage(byte[] imgData, int imgIndex)
		{
			// The first image after init has no previous index to measure from.
			if (m_BeginRecImgFlag == true)
			{
				m_BeginRecImgFlag = false;
			}
			else
			{
				int dropFrameNum = distanceFrame(m_ImgCounter, imgIndex) - 1;
				
				for (int i = 0; i < dropFrameNum; i++)
				{
					receiveImage(imgData);
				}
			}

			receiveImage(imgData);
			
			// Stored after writing, so the next call measures its gap from this image.
			m_ImgCounter = imgIndex;
			
			m_fileSize = this.avi_info.fd.Position;
		}
		
		/// <summary>
		/// Writes the whole header at the start of the new stream, from the RIFF head to the
		/// opening of the movi list, and resets the counters that the write methods advance. Each
		/// region has its own try with an empty catch, so a write that throws skips the rest of
		/// that region and the next region still runs. AviClose rewrites several of these fields at
		/// hard-coded offsets, so the byte layout written here must stay in step with those
		/// offsets.
		/// </summary>
		public void  AviOpen()
		{
			byte[] buf2 = new byte[2];
			byte[] buf4 = new byte[4];
			
			AviRecord.AVI_FILE_HEADER file_head;
			
			// AVI_FILE_HEADER is a class, so file_head refers to the shared object, and values set
			// here stay visible to AviWriteVideo, AviWriteAudio and AviClose.
			file_head = this.avi_info.AVIFileHeader;
			
			#region // RIFF and LIST
			
			try
			{
				//**** RIFF ****
				file_head.ccRIFF[0] = 0x52;
				file_head.ccRIFF[1] = 0x49;
				file_head.ccRIFF[2] = 0x46;
				file_head.ccRIFF[3] = 0x46;
				
				this.avi_info.fd.Write(file_head.ccRIFF, 0, 4);
				
				// Initial RIFF size; AviClose rewrites these four bytes at offset 4 from the final
				// movi and index sizes.
				Util.intToByteArray_LSB(0x00900422, file_head.avisize);
				this.avi_info.fd.Write(file_head.avisize, 0, 4);
				
				//**** AVI ****
				file_head.ccAVI[0] = 0x41;
				file_head.ccAVI[1] = 0x56;
				file_head.ccAVI[2] = 0x49;
				file_head.ccAVI[3] = 0x20;
				
				this.avi_info.fd.Write(file_head.ccAVI, 0, 4);
				
				//**** LIST ****
				file_head.ccLIST1[0] = 0x4c;
				file_head.ccLIST1[1] = 0x49;
				file_head.ccLIST1[2] = 0x53;
				file_head.ccLIST1[3] = 0x54;
				
				this.avi_info.fd.Write(file_head.ccLIST1, 0, 4);
				
				// The hdrl list size is a fixed value that AviClose does not rewrite.
				Util.intToByteArray_LSB(0x254, file_head.List1Size);
				this.avi_info.fd.Write(file_head.List1Size, 0, 4);
				
			}
			catch (Exception e)
			{
			}
			
			#endregion
			
			#region // hdrl avih
			
			try
			{
				//****avi file main header
				file_head.cchdrl[0] = 0x68;
				file_head.cchdrl[1] = 0x64;
				file_head.cchdrl[2] = 0x72;
				file_head.cchdrl[3] = 0x6c;
				
				this.avi_info.fd.Write(file_head.cchdrl, 0, 4);
				
				file_head.ccavih[0] = 0x61;
				file_head.ccavih[1] = 0x76;
				file_head.ccavih[2] = 0x69;
				file_head.ccavih[3] = 0x68;
				
				this.avi_info.fd.Write(file_head.ccavih, 0, 4);
				
				// The main header body is 56 bytes: the ten ints below plus four reserved zero
				// ints.
				file_head.MainAVIHeaderSize = 56;
				Util.intToByteArray_LSB(file_head.MainAVIHeaderSize, buf4);
				
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// This value lands at byte offset 32, after eight four-byte fields: RIFF, size,
				// AVI, LIST, size, hdrl, avih and size. AviClose overwrites it when it can measure
				// a frame rate.
				file_head.MainAVIHeader.dwMicroSecPerFrame = 125000;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwMicroSecPerFrame, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.MainAVIHeader.dwMaxBytesPerSec = 0;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwMaxBytesPerSec, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.MainAVIHeader.dwPaddingGranularity = 0;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwPaddingGranularity, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.MainAVIHeader.dwFlags = 0x110;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwFlags, buf4);
				
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// Starts at 600 and sits at offset 48. AviClose replaces it with the number of
				// video chunks written, including the repeated images.
				file_head.MainAVIHeader.dwTotalFrames = 600;
				
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwTotalFrames, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.MainAVIHeader.dwInitialFrames = 0;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwInitialFrames, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// Two strl lists follow: video first, then audio.
				file_head.MainAVIHeader.dwStreams = 2;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwStreams, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.MainAVIHeader.dwSuggestedBufferSize = 0;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwSuggestedBufferSize, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// Width and height come from the values init sets.
				file_head.MainAVIHeader.dwWidth = this.m_pwidth;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwWidth, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.MainAVIHeader.dwHeight = this.m_pheight;
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwHeight, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// Four zero ints fill the reserved end of the 56-byte body.
				Util.intToByteArray_LSB(0, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				this.avi_info.fd.Write(buf4, 0, 4);
				this.avi_info.fd.Write(buf4, 0, 4);
				this.avi_info.fd.Write(buf4, 0, 4);
			}
			catch (Exception e)
			{
			}
			
			#endregion
			
			#region // strl video
			
			try
			{
				//video stream 1
				file_head.ccLIST2[0] = 0x4c;
				file_head.ccLIST2[1] = 0x49;
				file_head.ccLIST2[2] = 0x53;
				file_head.ccLIST2[3] = 0x54;
				this.avi_info.fd.Write(file_head.ccLIST2, 0, 4);
				
				// Fixed size of the video strl list; it is not rewritten later.
				Util.intToByteArray_LSB(0x74, file_head.List2Size);
				this.avi_info.fd.Write(file_head.List2Size, 0, 4);
				
				file_head.ccstrl1[0] = 0x73;
				file_head.ccstrl1[1] = 0x74;
				file_head.ccstrl1[2] = 0x72;
				file_head.ccstrl1[3] = 0x6c;
				this.avi_info.fd.Write(file_head.ccstrl1, 0, 4);
				
				file_head.ccstrh1[0] = 0x73;
				file_head.ccstrh1[1] = 0x74;
				file_head.ccstrh1[2] = 0x72;
				file_head.ccstrh1[3] = 0x68;
				this.avi_info.fd.Write(file_head.ccstrh1, 0, 4);
				
				// The stream header body is 56 bytes: two FourCCs, ten ints and two trailing zero
				// ints.
				Util.intToByteArray_LSB(56, file_head.AVIStreamHeader1Size);
				this.avi_info.fd.Write(file_head.AVIStreamHeader1Size, 0, 4);
				
				file_head.AVIStreamHeader1.ccType[0] = 0x76;
				file_head.AVIStreamHeader1.ccType[1] = 0x69;
				file_head.AVIStreamHeader1.ccType[2] = 0x64;
				file_head.AVIStreamHeader1.ccType[3] = 0x73;
				this.avi_info.fd.Write(file_head.AVIStreamHeader1.ccType, 0, 4);
				
				//***** Handler of video stream is MJPG
				//MJPG : media Jpeg      MPEG:MPEG4	
				
				file_head.AVIStreamHeader1.ccHandler[0] = 0x4D;
				file_head.AVIStreamHeader1.ccHandler[1] = 0x4A;
				file_head.AVIStreamHeader1.ccHandler[2] = 0x50;
				file_head.AVIStreamHeader1.ccHandler[3] = 0x47;
				this.avi_info.fd.Write(file_head.AVIStreamHeader1.ccHandler, 0, 4);
				
				file_head.AVIStreamHeader1.wFlags = 0x00000100;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wFlags, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader1.wPriority = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wPriority, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader1.wInitialFrames = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wInitialFrames, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// Rate divided by scale is frames per second, so 8000 / 1000 gives 8. AviClose
				// later writes the measured rate × 1000 at offset 132 and leaves the scale at
				// 1000.
				file_head.AVIStreamHeader1.wScale = 1000;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wScale, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader1.wRate = 8000;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wRate, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader1.wStart = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wStart, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// Starts at 0 and sits at offset 140; AviClose sets it to the final frame count.
				file_head.AVIStreamHeader1.wLength = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wLength, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader1.wSuggestedBufferSize = 1048576;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wSuggestedBufferSize, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				// All 32 bits are set, which stores -1 through the unchecked cast.
				file_head.AVIStreamHeader1.wQuality = unchecked((int) (0xffffffff));
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wQuality, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader1.wSampleSize = 0;
				
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wSampleSize, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				Util.intToByteArray_LSB(0, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				//AVI_STREAM_HEADER
				
			}
			catch (Exception e)
			{
			}
			
			#endregion

			#region // strf video
			
			try
			{
				file_head.ccstrf1[0] = 0x73;
				file_head.ccstrf1[1] = 0x74;
				file_head.ccstrf1[2] = 0x72;
				file_head.ccstrf1[3] = 0x66;
				this.avi_info.fd.Write(file_head.ccstrf1, 0, 4);
				
				// The format body is 40 bytes: five ints, a four-byte tag and four zero ints.
				Util.intToByteArray_LSB(40, file_head.AVIStreamFormatSize);
				this.avi_info.fd.Write(file_head.AVIStreamFormatSize, 0, 4);
				
				//BITMAPINFOHEADER
				{
					file_head.AVIStreamFormat.length = 40;
					Util.intToByteArray_LSB(file_head.AVIStreamFormat.length, buf4);
					this.avi_info.fd.Write(buf4, 0, 4);
					
					// The AVIStreamFormat fields are set, but the bytes written come from the main
					// header, which holds the same m_pwidth and m_pheight values.
					file_head.AVIStreamFormat.Width = this.m_pwidth;
					Util.intToByteArray_LSB(file_head.MainAVIHeader.dwWidth, buf4);
					this.avi_info.fd.Write(buf4, 0, 4);
					
					file_head.AVIStreamFormat.Height = this.m_pheight;
					Util.intToByteArray_LSB(file_head.MainAVIHeader.dwHeight, buf4);
					this.avi_info.fd.Write(buf4, 0, 4);
					
					// Written little-endian, this one int fills two 16-bit fields: 0x0001 first,
					// then 0x0018.
					file_head.AVIStreamFormat.Flags = 0x00180001;
					Util.intToByteArray_LSB(file_head.AVIStreamFormat.Flags, buf4);
					this.avi_info.fd.Write(buf4, 0, 4);
					
					file_head.AVIStreamFormat.DXTag[0] = 0x4D;
					file_head.AVIStreamFormat.DXTag[1] = 0x4A;
					file_head.AVIStreamFormat.DXTag[2] = 0x50;
					file_head.AVIStreamFormat.DXTag[3] = 0x47;
					this.avi_info.fd.Write(file_head.AVIStreamFormat.DXTag, 0, 4);
					
					file_head.AVIStreamFormat.unknown = 0x000fd200;
					Util.intToByteArray_LSB(file_head.AVIStreamFormat.unknown, buf4);
					this.avi_info.fd.Write(buf4, 0, 4);
					
					Util.intToByteArray_LSB(0, buf4);
					this.avi_info.fd.Write(buf4, 0, 4);
					this.avi_info.fd.Write(buf4, 0, 4);
					this.avi_info.fd.Write(buf4, 0, 4);
					this.avi_info.fd.Write(buf4, 0, 4);

					//AVI_STREAM_FORMAT
					
				}
			}
			catch (Exception e)
			{
			}
			#endregion
			
			#region // strl audio
			
			try
			{
				// A JUNK chunk of 128 zero bytes from a fresh array; its 8-byte head and body
				// shift everything after it, including the audio header fields that AviClose
				// rewrites.
				file_head.ccJUNK1[0] = 0x4A;
				file_head.ccJUNK1[1] = 0x55;
				file_head.ccJUNK1[2] = 0x4E;
				file_head.ccJUNK1[3] = 0x4B;
				this.avi_info.fd.Write(file_head.ccJUNK1, 0, 4);
				
				Util.intToByteArray_LSB(128, file_head.JUNK1Size);
				this.avi_info.fd.Write(file_head.JUNK1Size, 0, 4);
				this.avi_info.fd.Write(file_head.cJUNK1, 0, 128);
				
				file_head.ccLIST3[0] = 0x4C;
				file_head.ccLIST3[1] = 0x49;
				file_head.ccLIST3[2] = 0x53;
				file_head.ccLIST3[3] = 0x54;
				this.avi_info.fd.Write(file_head.ccLIST3, 0, 4);
				
				// Fixed size of the audio strl list; it is not rewritten later.
				Util.intToByteArray_LSB(260, file_head.List3Size);
				this.avi_info.fd.Write(file_head.List3Size, 0, 4);
				
				file_head.ccstrl2[0] = 0x73;
				file_head.ccstrl2[1] = 0x74;
				file_head.ccstrl2[2] = 0x72;
				file_head.ccstrl2[3] = 0x6c;
				this.avi_info.fd.Write(file_head.ccstrl2, 0, 4);
				
				file_head.ccstrh2[0] = 0x73;
				file_head.ccstrh2[1] = 0x74;
				file_head.ccstrh2[2] = 0x72;
				file_head.ccstrh2[3] = 0x68;
				this.avi_info.fd.Write(file_head.ccstrh2, 0, 4);
				
				Util.intToByteArray_LSB(56, file_head.AVIStreamHeader2Size);
				this.avi_info.fd.Write(file_head.AVIStreamHeader2Size, 0, 4);
				
				file_head.AVIStreamHeader2.ccType[0] = 0x61;
				file_head.AVIStreamHeader2.ccType[1] = 0x75;
				file_head.AVIStreamHeader2.ccType[2] = 0x64;
				file_head.AVIStreamHeader2.ccType[3] = 0x73;
				this.avi_info.fd.Write(file_head.AVIStreamHeader2.ccType, 0, 4);
				
				// Written as four zero bytes, since nothing fills this array.
				this.avi_info.fd.Write(file_head.AVIStreamHeader2.ccHandler, 0, 4);
				
				file_head.AVIStreamHeader2.wFlags = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wFlags, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader2.wPriority = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wPriority, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader2.wInitialFrames = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wInitialFrames, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// A scale of 1 with a rate of nSamplesPerSec makes the stream length count sample
				// frames, which is the unit AviWriteAudio adds.
				file_head.AVIStreamHeader2.wScale = 1;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wScale, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader2.wRate = this.avi_info.audio.nSamplesPerSec;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wRate, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				file_head.AVIStreamHeader2.wStart = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wStart, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// Starts at 0 and sits at offset 400. AviWriteAudio accumulates the real length in
				// memory, and AviClose writes it here.
				file_head.AVIStreamHeader2.wLength = 0;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wLength, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				// The field is set to 1024, but the bytes written are
				// GlobalConfig.MAX_AUDIO_BUF_LEN, the largest chunk that receiveAudio produces.
				file_head.AVIStreamHeader2.wSuggestedBufferSize = 1024;
				Util.intToByteArray_LSB(GlobalConfig.MAX_AUDIO_BUF_LEN, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				file_head.AVIStreamHeader2.wQuality = 2000;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wQuality, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				// nBlockAlign, which is 2 for the mono 16-bit format init sets. AviWriteAudio
				// divides each chunk length by this value, so it must be set before any audio is
				// written.
				file_head.AVIStreamHeader2.wSampleSize = this.avi_info.audio.nBlockAlign;
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wSampleSize, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				Util.intToByteArray_LSB(0, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
			}
			catch (Exception e)
			{
			}
			
			#endregion
			
			#region // strf audio
			
			try
			{
				file_head.ccstrf2[0] = 0x73;
				file_head.ccstrf2[1] = 0x74;
				file_head.ccstrf2[2] = 0x72;
				file_head.ccstrf2[3] = 0x66;
				this.avi_info.fd.Write(file_head.ccstrf2, 0, 4);
				
				Util.intToByteArray_LSB(0x32, file_head.AVIAudioStreamFormatSize);
				this.avi_info.fd.Write(file_head.AVIAudioStreamFormatSize, 0, 4);
				
				//WAVEFORMATEX
				{
					// Two-byte fields go through shortToByteArray_LSB into buf2 and four-byte
					// fields through intToByteArray_LSB into buf4, so every field is written
					// little-endian in declaration order.
					file_head.AVIAudioStreamFormat.wFormatTag = this.avi_info.audio.wFormatTag;
					Util.shortToByteArray_LSB(file_head.AVIAudioStreamFormat.wFormatTag, buf2);
					this.avi_info.fd.Write(buf2, 0, 2);
					
					file_head.AVIAudioStreamFormat.nChannels = this.avi_info.audio.nChannels;
					Util.shortToByteArray_LSB(file_head.AVIAudioStreamFormat.nChannels, buf2);
					this.avi_info.fd.Write(buf2, 0, 2);
					
					file_head.AVIAudioStreamFormat.nSamplesPerSec = this.avi_info.audio.nSamplesPerSec;
					Util.intToByteArray_LSB(file_head.AVIAudioStreamFormat.nSamplesPerSec, buf4);
					this.avi_info.fd.Write(buf4, 0, 4);
					
					file_head.AVIAudioStreamFormat.nAvgBytesPerSec = this.avi_info.audio.nAvgBytesPerSec;
					Util.intToByteArray_LSB(file_head.AVIAudioStreamFormat.nAvgBytesPerSec, buf4);
					this.avi_info.fd.Write(buf4, 0, 4);
					
					file_head.AVIAudioStreamFormat.nBlockAlign = this.avi_info.audio.nBlockAlign;
					Util.shortToByteArray_LSB(file_head.AVIAudioStreamFormat.nBlockAlign, buf2);
					this.avi_info.fd.Write(buf2, 0, 2);
					
					file_head.AVIAudioStreamFormat.wBitsPerSample = this.avi_info.audio.wBitsPerSample;
					Util.shortToByteArray_LSB(file_head.AVIAudioStreamFormat.wBitsPerSample, buf2);
					this.avi_info.fd.Write(buf2, 0, 2);
					
					file_head.AVIAudioStreamFormat.cbSize = this.avi_info.audio.cbSize;
					Util.shortToByteArray_LSB(file_head.AVIAudioStreamFormat.cbSize, buf2);
					this.avi_info.fd.Write(buf2, 0, 2);
					
					// init sets no nSamplePerBlock and the coefficient arrays are freshly
					// allocated, so these fields are written as zeros.
					file_head.AVIAudioStreamFormat.nSamplePerBlock = this.avi_info.audio.nSamplePerBlock;
					Util.shortToByteArray_LSB(file_head.AVIAudioStreamFormat.nSamplePerBlock, buf2);
					this.avi_info.fd.Write(buf2, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.nNumCoef, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef1_0, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef2_0, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef1_1, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef2_1, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef1_2, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef2_2, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef1_3, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef2_3, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef1_4, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef2_4, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef1_5, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef2_5, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef1_6, 0, 2);
					this.avi_info.fd.Write(file_head.AVIAudioStreamFormat.Coef2_6, 0, 2);
				}
			}
			catch (Exception e)
			{
			}
			#endregion
			
			#region //other
			
			try
			{
				file_head.ccJUNK2[0] = 0x4A;
				file_head.ccJUNK2[1] = 0x55;
				file_head.ccJUNK2[2] = 0x4E;
				file_head.ccJUNK2[3] = 0x4B;
				this.avi_info.fd.Write(file_head.ccJUNK2, 0, 4);
				
				// Only the first 126 bytes of the zeroed cJUNK2 array are written, the same count
				// as the size field.
				Util.intToByteArray_LSB(126, file_head.JUNK2Size);
				this.avi_info.fd.Write(file_head.JUNK2Size, 0, 4);
				this.avi_info.fd.Write(file_head.cJUNK2, 0, 126);
				
				file_head.ccJUNK3[0] = 0x4A;
				file_head.ccJUNK3[1] = 0x55;
				file_head.ccJUNK3[2] = 0x4E;
				file_head.ccJUNK3[3] = 0x4B;
				this.avi_info.fd.Write(file_head.ccJUNK3, 0, 4);
				
				Util.intToByteArray_LSB(128, file_head.JUNK3Size);
				this.avi_info.fd.Write(file_head.JUNK3Size, 0, 4);
				this.avi_info.fd.Write(file_head.cJUNK3, 0, 128);
				
				file_head.ccLISTMOVI[0] = 0x4C;
				file_head.ccLISTMOVI[1] = 0x49;
				file_head.ccLISTMOVI[2] = 0x53;
				file_head.ccLISTMOVI[3] = 0x54;
				this.avi_info.fd.Write(file_head.ccLISTMOVI, 0, 4);
				
				// The movi size is written as zero here. The in-memory moviListSize then grows
				// with each chunk, and AviClose writes the final value.
				file_head.moviListSize = 0;
				
				Util.intToByteArray_LSB(file_head.moviListSize, file_head.FccmoviListSize);
				this.avi_info.fd.Write(file_head.FccmoviListSize, 0, 4);
				
				file_head.ccmovi[0] = 0x6D;
				file_head.ccmovi[1] = 0x6F;
				file_head.ccmovi[2] = 0x76;
				file_head.ccmovi[3] = 0x69;
				this.avi_info.fd.Write(file_head.ccmovi, 0, 4);
				
				// The counters restart, and index offsets count from the movi FourCC. The first
				// chunk therefore begins 4 bytes after it, and moviListSize starts at 4 to include
				// that FourCC.
				this.avi_info.mp4.m_idxSizeWrited = 0;
				
				this.avi_info.mp4.m_mp4para.dwChunkOffset = 4;
				
				file_head.moviListSize = 4;
				Util.intToByteArray_LSB(0x0004, file_head.FccmoviListSize);
				this.avi_info.mp4.m_mp4para.TotalFrameNumber = 0;
				
			}
			catch (Exception e)
			{
			}
			
			#endregion
			
		}
		
		#region // close
		
		/// <summary>
		/// Finishes the file. It appends idx1 from the in-memory index, derives the frame rate from
		/// the timestamps that init and Close recorded, seeks back to rewrite header fields, and
		/// closes the stream. Close stamps the end time first. If this method is called directly,
		/// end_video_frame_time_stamp is still 0, the elapsed time is negative, the computed rate
		/// is not above zero, and the initial rate stays.
		/// </summary>
		public void  AviClose()
		{
			AviRecord.MP4 mp4 = this.avi_info.mp4;
			AviRecord.MOVI_HEADER h = new AviRecord.MOVI_HEADER();
			AviRecord.AVI_FILE_HEADER file_head;
			
			file_head = this.avi_info.AVIFileHeader;
			byte[] buf4 = new byte[4];

			#region // idx1
			
			h.FourCC[0] = 0x69;
			h.FourCC[1] = 0x64;
			h.FourCC[2] = 0x78;
			h.FourCC[3] = 0x31;
			// The idx1 body is exactly the filled part of the index buffer, 16 bytes per indexed
			// chunk; 1000 chunks give 16000 bytes.
			h.FrameSize = this.avi_info.mp4.m_idxSizeWrited;
			
			try
			{
				this.avi_info.fd.Write(h.FourCC, 0, 4);
				
				Util.intToByteArray_LSB(h.FrameSize, h.FccFrameSize);
				this.avi_info.fd.Write(h.FccFrameSize, 0, 4);
				// Written at the current position, which is right after the last chunk and so at
				// the end of the movi list.
				this.avi_info.fd.Write(this.avi_info.mp4.m_idxBuf, 0, h.FrameSize);
			}
			catch (Exception e)
			{
			}
			
			#endregion

			#region // strl video
			// The count of video chunks from AviWriteVideo, including the repeats that getImage
			// inserts for skipped indexes.
			file_head.MainAVIHeader.dwTotalFrames = mp4.m_mp4para.TotalFrameNumber;
			// The RIFF size is a fixed header length plus the movi size, 8 bytes for the idx1 head
			// and the index body.
			Util.intToByteArray_LSB(0x2f0 + file_head.moviListSize + 8 + h.FrameSize, file_head.avisize);
			
			// The timestamps are in milliseconds, so frames × 1000 / elapsed ms gives frames per
			// second. For example, 80 frames over 10000 ms gives 8.0.
			double frameRateVideo = (double) (file_head.MainAVIHeader.dwTotalFrames * 1000) / (double) (this.avi_info.end_video_frame_time_stamp - this.avi_info.first_video_frame_time_stamp);
			// With no frame, or no time between init and Close, there is no rate and the
			// provisional 8 fps from AviOpen stays.
			if (frameRateVideo > 0 && !double.IsInfinity(frameRateVideo))
			{
				// Stored × 1000 against the scale of 1000 set in AviOpen: 8.0 fps becomes 8000 and
				// 12.5 fps becomes 12500.
				file_head.AVIStreamHeader1.wRate = (int) (frameRateVideo * 1000);
				// Microseconds per frame. For example, 8 fps gives 125000.
				double usPerFrame = 1000000 / frameRateVideo;
				file_head.MainAVIHeader.dwMicroSecPerFrame = (int) usPerFrame;
			}
			// The video stream length is the frame count whether or not a rate could be measured.
			file_head.AVIStreamHeader1.wLength = file_head.MainAVIHeader.dwTotalFrames;
			
			try
			{
				// These offsets follow the layout that AviOpen writes: 4 for the RIFF size, 32 and
				// 48 in the main header, 132 and 140 in the video stream header, and 400 in the
				// audio stream header.
				this.avi_info.fd.Seek(4, System.IO.SeekOrigin.Begin);
				this.avi_info.fd.Write(file_head.avisize, 0, 4);
				
				this.avi_info.fd.Seek(32, System.IO.SeekOrigin.Begin);
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwMicroSecPerFrame, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);

				this.avi_info.fd.Seek(48, System.IO.SeekOrigin.Begin);
				Util.intToByteArray_LSB(file_head.MainAVIHeader.dwTotalFrames, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				this.avi_info.fd.Seek(132, System.IO.SeekOrigin.Begin);
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wRate, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				this.avi_info.fd.Seek(140, System.IO.SeekOrigin.Begin);
				Util.intToByteArray_LSB(file_head.AVIStreamHeader1.wLength, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
				
				this.avi_info.fd.Seek(400, System.IO.SeekOrigin.Begin); // audio sample number
				// The audio length accumulated by AviWriteAudio, in sample frames.
				Util.intToByteArray_LSB(file_head.AVIStreamHeader2.wLength, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);

				// The final moviListSize: the movi FourCC plus every chunk with its 8-byte head.
				this.avi_info.fd.Seek(0x2f4, System.IO.SeekOrigin.Begin);
				Util.intToByteArray_LSB(file_head.moviListSize, buf4);
				this.avi_info.fd.Write(buf4, 0, 4);
			}
			catch (Exception e)
			{
			}
			
			// All patch-ups must happen before the stream is closed, and it is closed even when
			// one fails. Nothing may be written to this object after this.
			try
			{
				this.avi_info.fd.Close();
			}
			catch (Exception e)
			{
			}

			#endregion
		}
		
		#endregion

		#region // write image
		
		/// <summary>
		/// Appends one video chunk and its index entry. The offset and movi size advance by the
		/// chunk size, padded to even, plus its 8-byte header; the frame count by one.
		/// </summary>
		public void  AviWriteVideo(byte[] data, int length)
		{
			// mp4 and file_head refer to the shared objects, so the counter updates below persist
			// across calls.
			AviRecord.MP4 mp4 = this.avi_info.mp4;
			AviRecord.AVI_FILE_HEADER file_head;
			file_head = this.avi_info.AVIFileHeader;
			AviRecord.MOVI_HEADER h = new AviRecord.MOVI_HEADER();

			byte[] FourCC = new byte[4];
			byte[] index_dwFlags = new byte[4];
			byte[] index_dwChunkOffset = new byte[4];
			byte[] index_dwChunkLength = new byte[4];
			
			// The same four bytes go into the chunk head (h.FourCC) and into the index entry
			// (FourCC).
			h.FourCC[0] = 0x30;
			h.FourCC[1] = 0x30;
			h.FourCC[2] = 0x64;
			h.FourCC[3] = 0x62;
			FourCC[0] = 0x30;
			FourCC[1] = 0x30;
			FourCC[2] = 0x64;
			FourCC[3] = 0x62;
			h.FrameSize = length;
			// Each index entry carries the flag 0x10; AviWriteAudio uses the same flag.
			Util.intToByteArray_LSB(0x10, index_dwFlags);
			// The offset is read before it advances, so the entry points at this chunk's own head.
			Util.intToByteArray_LSB(mp4.m_mp4para.dwChunkOffset, index_dwChunkOffset);
			Util.intToByteArray_LSB(h.FrameSize, index_dwChunkLength);
			// RIFF chunks start at even offsets, so an odd-sized frame is followed by a pad byte.
			int padded = h.FrameSize + (h.FrameSize & 1);
			
			// A chunk that cannot be written goes to the caller before anything counts it.
			try
			{
				this.avi_info.fd.Write(h.FourCC, 0, 4);
				Util.intToByteArray_LSB(h.FrameSize, h.FccFrameSize);
				this.avi_info.fd.Write(h.FccFrameSize, 0, 4);
				this.avi_info.fd.Write(data, 0, h.FrameSize);
				// Writes padded - FrameSize bytes from a one-byte zero array: one byte for an odd
				// size, none for an even one.
				this.avi_info.fd.Write(new byte[1], 0, padded - h.FrameSize);
			}
			catch (Exception e)
			{
				throw;
			}
			
			// TotalFrameNumber becomes dwTotalFrames and the video stream length in AviClose.
			mp4.m_mp4para.TotalFrameNumber = mp4.m_mp4para.TotalFrameNumber + 1;
			mp4.m_NumCurrentVideo++;
			
			file_head.moviListSize = file_head.moviListSize + padded + 8;
			// For example, with the offset at 4 and a 5000-byte frame, the next chunk starts at
			// 5012, and also after a 4999-byte frame.
			mp4.m_mp4para.dwChunkOffset = mp4.m_mp4para.dwChunkOffset + padded + 8;
			
			// 1048560 is the 1048576-byte buffer minus one 16-byte entry, so an entry that passes
			// this test always fits. The receive methods test the same limit before calling, so
			// through them every chunk gets an entry.
			if (this.avi_info.mp4.m_idxSizeWrited <= 1048560)
			{
				System.Array.Copy(FourCC, 0, this.avi_info.mp4.m_idxBuf, this.avi_info.mp4.m_idxSizeWrited, 4);
				System.Array.Copy(index_dwFlags, 0, this.avi_info.mp4.m_idxBuf, this.avi_info.mp4.m_idxSizeWrited + 4, 4);
				System.Array.Copy(index_dwChunkOffset, 0, this.avi_info.mp4.m_idxBuf, this.avi_info.mp4.m_idxSizeWrited + 8, 4);
				System.Array.Copy(index_dwChunkLength, 0, this.avi_info.mp4.m_idxBuf, this.avi_info.mp4.m_idxSizeWrited + 12, 4);
				// At most 1048576 / 16 = 65536 entries fit.
				this.avi_info.mp4.m_idxSizeWrited += 16;
			}
		}

		#endregion

		#region // write audio
		
		/// <summary>
		/// Appends one audio chunk of length bytes and its index entry. The audio length grows by
		/// the number of sample frames.
		/// </summary>
		public void  AviWriteAudio(sbyte[] data, int length)
		{
			AviRecord.MOVI_HEADER h = new AviRecord.MOVI_HEADER();
			AviRecord.AVI_FILE_HEADER file_head;
			file_head = this.avi_info.AVIFileHeader;
			AviRecord.MP4 mp4 = this.avi_info.mp4;

			byte[] FourCC = new byte[4];
			byte[] index_dwFlags = new byte[4];
			byte[] index_dwChunkOffset = new byte[4];
			byte[] index_dwChunkLength = new byte[4];
			
			h.FourCC[0] = 0x30;
			h.FourCC[1] = 0x31;
			h.FourCC[2] = 0x77;
			h.FourCC[3] = 0x62;
			h.FrameSize = length;
			FourCC[0] = 0x30;
			FourCC[1] = 0x31;
			FourCC[2] = 0x77;
			FourCC[3] = 0x62;
			Util.intToByteArray_LSB(0x10, index_dwFlags);
			Util.intToByteArray_LSB(mp4.m_mp4para.dwChunkOffset, index_dwChunkOffset);
			Util.intToByteArray_LSB(h.FrameSize, index_dwChunkLength);
			
			// A chunk that cannot be written goes to the caller before anything counts it.
			try
			{
				this.avi_info.fd.Write(h.FourCC, 0, 4);
				Util.intToByteArray_LSB(h.FrameSize, h.FccFrameSize);
				this.avi_info.fd.Write(h.FccFrameSize, 0, 4);
				{
					// FileStream.Write takes byte[], so the sbyte data is block-copied bit for bit
					// into a byte array of the same length. Only the first length bytes are
					// written, so length must not exceed data.Length.
					byte[] buf = new byte[data.Length];
					System.Buffer.BlockCopy(data, 0, buf, 0, data.Length);
					this.avi_info.fd.Write(buf, 0, length);
				}
			}
			catch (Exception e)
			{
				throw;
			}
			
			// Audio chunks get no pad byte, so the offset and the movi size advance by exactly
			// length + 8.
			file_head.moviListSize = file_head.moviListSize + h.FrameSize + 8;
			mp4.m_mp4para.dwChunkOffset = mp4.m_mp4para.dwChunkOffset + h.FrameSize + 8;
			// With a sample size of 2, a 1024-byte chunk adds 512 sample frames, and integer
			// division drops a trailing odd byte. The sample size is set in AviOpen, so AviOpen
			// must run before this.
			file_head.AVIStreamHeader2.wLength = file_head.AVIStreamHeader2.wLength + h.FrameSize / file_head.AVIStreamHeader2.wSampleSize;
			
			// Same index bound as in AviWriteVideo.
			if (this.avi_info.mp4.m_idxSizeWrited <= 1048560)
			{
				System.Array.Copy(FourCC, 0, this.avi_info.mp4.m_idxBuf, this.avi_info.mp4.m_idxSizeWrited, 4);
				System.Array.Copy(index_dwFlags, 0, this.avi_info.mp4.m_idxBuf, this.avi_info.mp4.m_idxSizeWrited + 4, 4);
				System.Array.Copy(index_dwChunkOffset, 0, this.avi_info.mp4.m_idxBuf, this.avi_info.mp4.m_idxSizeWrited + 8, 4);
				System.Array.Copy(index_dwChunkLength, 0, this.avi_info.mp4.m_idxBuf, this.avi_info.mp4.m_idxSizeWrited + 12, 4);
				this.avi_info.mp4.m_idxSizeWrited += 16;
			}
		}
		
		#endregion

		#region //Get Record Size
		/// <Summary>
		/// Get Recording Audio and Video Data Size
		/// </Summary>
		/// <returns> 录制数据的大小(字节)</returns>
		public long  getCurrentRecordSize()
		{
			// The size sampled at the last getImage or getAudio call. It is 0 after init until one
			// of them runs, and it never includes the bytes that AviClose appends.
			return m_fileSize;
		}
		
		#endregion

		#region// Init
		
		/// <summary>
		/// Starts a new recording. It resets the per-file fields, fills the audio format that
		/// AviOpen writes, creates the file, writes the header and stamps the start time that
		/// AviClose uses for the frame rate.
		/// </summary>
		public void  init(String filename)
		{
			m_fileSize = 0;
			
			// Fixed frame size; AviOpen writes it into the main header and the video format.
			m_pwidth = 640;
			m_pheight = 480;
			
			m_BeginRecImgFlag = true;
			
			avi_info = new AviRecord.AVI_INFO();
			
			// Format tag 1 with one channel of 16-bit samples, so the block align is 1 × 16 / 8 =
			// 2 bytes and the byte rate is SAMPLERATE × 2.
			avi_info.audio.wFormatTag = 0x0001;
			
			avi_info.audio.nSamplesPerSec = ADPCMDecoder.SAMPLERATE;
			avi_info.audio.nChannels = 1;
			avi_info.audio.wBitsPerSample = 16;
			avi_info.audio.nBlockAlign = (short) (avi_info.audio.nChannels * avi_info.audio.wBitsPerSample / 8);
			avi_info.audio.nAvgBytesPerSec = avi_info.audio.nSamplesPerSec * avi_info.audio.nBlockAlign;
			avi_info.audio.cbSize = 32;
			
			m_filename = filename;
			
			// A file that cannot be created goes to the caller, and no header is written.
			try
			{
				// FileMode.Create replaces any file that already exists at this path.
				avi_info.fd = new System.IO.FileStream(m_filename, System.IO.FileMode.Create);
			}
			catch (Exception ex)
			{
				throw;
			}
			
			AviOpen();
			
			// Stamped in whole milliseconds after the header is written. AviClose divides the
			// frame count by the time from here to Close.
			avi_info.first_video_frame_time_stamp = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
		}
		#endregion
		
		#region// end(Close)
		
		/// <summary>
		/// Stamps the end time and finishes the file. The stream is closed afterwards, so getImage
		/// and getAudio must not be called again until the next init.
		/// </summary>
		public void  Close()
		{
			avi_info.end_video_frame_time_stamp = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
			
			AviClose();
		}
		#endregion

		/// <summary>
		/// In-memory copy of the header that AviOpen writes. The four-byte arrays hold FourCCs or
		/// little-endian sizes ready to write, and the int fields hold values converted when
		/// written or rewritten. Each recording has one instance, reached through
		/// avi_info.AVIFileHeader.
		/// </summary>
		public class AVI_FILE_HEADER
		{
			public byte[] ccRIFF;
			
			public byte[] avisize;
			
			public byte[] ccAVI;
			
			public byte[] ccLIST1;
			public byte[] List1Size;
			public byte[] cchdrl;
			public byte[] ccavih;
			public int MainAVIHeaderSize;
			public AviRecord.MAIN_AVI_HEADER MainAVIHeader;
			public byte[] ccLIST2;
			public byte[] List2Size;
			public byte[] ccstrl1;
			public byte[] ccstrh1;
			public byte[] AVIStreamHeader1Size;
			public AviRecord.AVI_STREAM_HEADER AVIStreamHeader1;
			public byte[] ccstrf1;
			public byte[] AVIStreamFormatSize;
			public AviRecord.AVI_STREAM_FORMAT AVIStreamFormat;
			public byte[] ccJUNK1;
			public byte[] JUNK1Size;
			public byte[] cJUNK1;
			public byte[] ccLIST3;
			public byte[] List3Size;
			public byte[] ccstrl2;
			public byte[] ccstrh2;
			public byte[] AVIStreamHeader2Size;
			public AviRecord.AVI_STREAM_HEADER AVIStreamHeader2;
			public byte[] ccstrf2;
			public byte[] AVIAudioStreamFormatSize;
			public AviRecord.AVI_AUDIO_STREAM_FORMAT AVIAudioStreamFormat;
			public byte[] ccJUNK2;
			public byte[] JUNK2Size;
			public byte[] cJUNK2;
			public byte[] ccJUNK3;
			public byte[] JUNK3Size;
			public byte[] cJUNK3;
			public byte[] ccLISTMOVI;
			/// <summary>
			/// Running movi size: 4 for the movi FourCC plus every chunk with its 8-byte head and
			/// any pad byte. It stays in memory until AviClose writes it.
			/// </summary>
			public int moviListSize;
			public byte[] FccmoviListSize;
			public byte[] ccmovi;
			
			public AVI_FILE_HEADER()
			{
				ccRIFF = new byte[4];

				avisize = new byte[4];
				
				ccAVI = new byte[4];
				
				ccLIST1 = new byte[4];
				List1Size = new byte[4];
				
				cchdrl = new byte[4];
				ccavih = new byte[4];
				MainAVIHeaderSize = 0;
				MainAVIHeader = new AviRecord.MAIN_AVI_HEADER();
				
				ccLIST2 = new byte[4];
				List2Size = new byte[4];
				ccstrl1 = new byte[4];
				ccstrh1 = new byte[4];
				AVIStreamHeader1Size = new byte[4];
				AVIStreamHeader1 = new AviRecord.AVI_STREAM_HEADER();
				
				ccstrf1 = new byte[4];
				AVIStreamFormatSize = new byte[4];
				AVIStreamFormat = new AviRecord.AVI_STREAM_FORMAT();
				
				ccJUNK1 = new byte[4];
				JUNK1Size = new byte[4];
				cJUNK1 = new byte[128];
				
				ccLIST3 = new byte[4];
				List3Size = new byte[4];
				
				ccstrl2 = new byte[4];
				ccstrh2 = new byte[4];
				AVIStreamHeader2Size = new byte[4];
				AVIStreamHeader2 = new AviRecord.AVI_STREAM_HEADER();
				ccstrf2 = new byte[4];
				AVIAudioStreamFormatSize = new byte[4];
				AVIAudioStreamFormat = new AviRecord.AVI_AUDIO_STREAM_FORMAT();
				
				ccJUNK2 = new byte[4];
				JUNK2Size = new byte[4];
				cJUNK2 = new byte[1824];
				
				ccJUNK3 = new byte[4];
				JUNK3Size = new byte[4];
				cJUNK3 = new byte[128];
				
				ccLISTMOVI = new byte[4];
				
				FccmoviListSize = new byte[4];
				ccmovi = new byte[4];
			}
		}

		/// <summary>
		/// Audio format fields in the order AviOpen writes them. Int16 fields take two bytes and
		/// int fields four. init fills avi_info.audio, and AviOpen copies those values into the
		/// header's instance before writing.
		/// </summary>
		public class AVI_AUDIO_STREAM_FORMAT
		{
			public Int16 wFormatTag;
			public Int16 nChannels;
			public int nSamplesPerSec;
			public int nAvgBytesPerSec;
			public Int16 nBlockAlign;
			public Int16 wBitsPerSample;
			public Int16 cbSize;
			public Int16 nSamplePerBlock;
			/// <summary>
			/// Two-byte arrays left zeroed; AviOpen writes them unchanged.
			/// </summary>
			public byte[] nNumCoef;
			public byte[] Coef1_0;
			public byte[] Coef2_0;
			public byte[] Coef1_1;
			public byte[] Coef2_1;
			public byte[] Coef1_2;
			public byte[] Coef2_2;
			public byte[] Coef1_3;
			public byte[] Coef2_3;
			public byte[] Coef1_4;
			public byte[] Coef2_4;
			public byte[] Coef1_5;
			public byte[] Coef2_5;
			public byte[] Coef1_6;
			public byte[] Coef2_6;
			
			public AVI_AUDIO_STREAM_FORMAT()
			{
				wFormatTag = 0;
				nChannels = 0;
				nSamplesPerSec = 0;
				nAvgBytesPerSec = 0;
				nBlockAlign = 0;
				wBitsPerSample = 0;
				cbSize = 0;
				nSamplePerBlock = 0;
				nNumCoef = new byte[2];
				Coef1_0 = new byte[2];
				Coef2_0 = new byte[2];
				Coef1_1 = new byte[2];
				Coef2_1 = new byte[2];
				Coef1_2 = new byte[2];
				Coef2_2 = new byte[2];
				Coef1_3 = new byte[2];
				Coef2_3 = new byte[2];
				Coef1_4 = new byte[2];
				Coef2_4 = new byte[2];
				Coef1_5 = new byte[2];
				Coef2_5 = new byte[2];
				Coef1_6 = new byte[2];
				Coef2_6 = new byte[2];
			}
		}
		
		/// <summary>
		/// Video format values set by AviOpen; in place of Reserved, AviOpen writes four zero ints.
		/// </summary>
		public class AVI_STREAM_FORMAT
		{
			public int length;
			public int Width;
			public int Height;
			public int Flags;
			public byte[] DXTag;
			public int unknown;
			public int[] Reserved;
			
			public AVI_STREAM_FORMAT()
			{
				DXTag = new byte[4];
				Reserved = new int[4];
			}
		}
		
		/// <summary>
		/// Per-recording state built by init. fd is the output stream, the two timestamps are
		/// milliseconds used for the frame rate, and AVIFileHeader, mp4 and audio hold the header
		/// values, chunk counters and audio format.
		/// </summary>
		public class AVI_INFO
		{
			public char type;
			public int time;
			public int last;
			public int frames;
			public char fps;
			public char[] head; // avi head
			/// <summary>
			/// Null until init opens the file; AviClose closes it.
			/// </summary>
			public System.IO.FileStream fd;
			public int size; // audio or video size
			public int frate;
			
			public long first_video_frame_time_stamp;
			public long end_video_frame_time_stamp;
			public long vts;
			
			public AviRecord.AVI_FILE_HEADER AVIFileHeader;
			public AviRecord.MP4 mp4;
			public int mp4_vol_hdr_is_sent;
			public AviRecord.AVI_AUDIO_STREAM_FORMAT audio;
			
			public AVI_INFO()
			{
				type = '\0';
				time = 0;
				last = 0;
				frames = 0;
				fps = '\0';
				head = new char[40];
				fd = null;
				size = 0;
				frate = 0;
				
				first_video_frame_time_stamp = 0;
				end_video_frame_time_stamp = 0;
				vts = 0;
				
				AVIFileHeader = new AviRecord.AVI_FILE_HEADER();
				mp4 = new AviRecord.MP4();
				mp4_vol_hdr_is_sent = 0;
				audio = new AviRecord.AVI_AUDIO_STREAM_FORMAT();
			}
		}
		
		/// <summary>
		/// Used for both stream headers. wRate / wScale is the stream's rate, and wLength is its
		/// length in those units.
		/// </summary>
		public class AVI_STREAM_HEADER
		{
			public byte[] ccType;
			public byte[] ccHandler;
			public int wFlags;
			public int wPriority;
			public int wInitialFrames;
			public int wScale;
			public int wRate;
			public int wStart;
			public int wLength;
			public int wSuggestedBufferSize;
			public int wQuality;
			public int wSampleSize;
			public int unknown1;
			public int unknown2;
			
			public AVI_STREAM_HEADER()
			{
				ccType = new byte[4];
				ccHandler = new byte[4];
			}
		}
		
		/// <summary>
		/// Field layout of one 16-byte index entry; the write methods build entries directly as
		/// bytes in m_idxBuf.
		/// </summary>
		public class AVI_INDEX_ENTRY
		{
			public byte[] FourCC;
			public int dwFlags;
			public int dwChunkOffset;
			public int dwChunkLength;
			
			public AVI_INDEX_ENTRY()
			{
				FourCC = new byte[4];
			}
		}
		
		/// <summary>
		/// Main header values; dwReserved is allocated, but AviOpen writes zero ints in its place.
		/// </summary>
		public class MAIN_AVI_HEADER
		{
			public int dwMicroSecPerFrame;
			public int dwMaxBytesPerSec;
			public int dwPaddingGranularity;
			public int dwFlags;
			public int dwTotalFrames;
			public int dwInitialFrames;
			public int dwStreams;
			public int dwSuggestedBufferSize;
			public int dwWidth;
			public int dwHeight;
			public int[] dwReserved;
			
			public MAIN_AVI_HEADER()
			{
				dwReserved = new int[4];
			}
		}
		
		/// <summary>
		/// Head of one chunk: its FourCC and its size as four little-endian bytes. FrameSize is the
		/// body length without any pad byte.
		/// </summary>
		public class MOVI_HEADER
		{
			public byte[] FourCC;
			public byte[] FccFrameSize;
			public int FrameSize;
			
			public MOVI_HEADER()
			{
				FourCC = new byte[4];
				FccFrameSize = new byte[4];
			}
		}
		
		/// <summary>
		/// Holds the chunk counters and the index buffer that the write methods share during one
		/// recording.
		/// </summary>
		public class MP4
		{
			public AviRecord.BITMAPINFO m_vih;
			public AviRecord.SMP4Info m_info;
			public AviRecord.MP4PARA m_mp4para;
			/// <summary>
			/// Incremented once per video chunk, alongside TotalFrameNumber.
			/// </summary>
			public int m_NumCurrentVideo;
			public int m_HeaderLen;
			public int m_FrameBufLen;
			public bool m_bStartAVI;
			
			public bool m_bGotFirstI;
			
			public int m_VideoType;
			
			public char m_FrameType;
			
			public int m_FAviSize;
			public int m_FIdxSize;
			public int m_FIdxWSize;
			public int m_FinalSize;
			public int m_FErrFlag;
			public int m_Frate;
			public int m_FOddFlag;
			
			public byte[] m_VolHeader;
			public AviRecord.MOVI_HEADER m_MovHeader;
			public AviRecord.AVI_INDEX_ENTRY m_AviIdxEntry;
			
			public AviRecord.AVI_FILE_HEADER m_AviFHeader;
			public byte[] m_tBuf;
			public byte[] m_AVIBuf;
			public byte[] m_FrameBuf;
			public byte[] m_iBuf;
			public byte[] m_oBuf;
			/// <summary>
			/// Index entries gathered while recording, 1048576 bytes or 65536 entries. AviClose
			/// writes the first m_idxSizeWrited bytes as the idx1 body.
			/// </summary>
			public byte[] m_idxBuf;
			public int m_iSize;
			public int m_oSize;
			
			public int m_oSizeWrited;
			/// <summary>
			/// Number of filled bytes in m_idxBuf, always a multiple of 16; AviOpen resets it to 0.
			/// </summary>
			public int m_idxSizeWrited;
			
			public MP4()
			{
				m_vih = new AviRecord.BITMAPINFO();
				m_info = new AviRecord.SMP4Info();
				m_mp4para = new AviRecord.MP4PARA();
				m_NumCurrentVideo = 0;
				m_HeaderLen = 0;
				m_FrameBufLen = 0;
				m_bStartAVI = false;
				m_bGotFirstI = false;
				
				m_FAviSize = 0;
				m_FIdxSize = 0;
				m_FIdxWSize = 0;
				m_FinalSize = 0;
				m_FErrFlag = 0;
				m_Frate = 0;
				
				m_VolHeader = new byte[20];
				m_MovHeader = new AviRecord.MOVI_HEADER();
				m_AviIdxEntry = new AviRecord.AVI_INDEX_ENTRY();
				
				m_AviFHeader = new AviRecord.AVI_FILE_HEADER();
				m_idxBuf = new byte[1048576];
				
				m_oSizeWrited = 0;
				m_idxSizeWrited = 0;
			}
		}
		
		public class MP4PARA
		{
			public int DisplayMode;
			public int frame_rate;
			public char[] Location; // location of AVI file
			public char[] AviChunkFileName;
			public char[] IndexChunkFileName;
			public int TotalFrameNumber; // current total frame number
			
			/// <summary>
			/// Offset of the next chunk, counted from the movi FourCC. AviOpen starts it at 4, and
			/// each chunk adds its size, any pad byte and 8.
			/// </summary>
			public int dwChunkOffset;
			public int width;
			public int height;
			
			public MP4PARA()
			{
				Location = new char[20];
				AviChunkFileName = new char[128];
				IndexChunkFileName = new char[128];
			}
		}
		
		public class SMP4Info
		{
			// VOS Header
			public int short_video_header; // 0: H.263 bitstream; 1: H.263 + bitstream 2: H.263 ++ bitstream
			
			/// used when iShortVideoHeader == 0
			
			// VO header
			public int random_accessible_vol;
			public int video_object_type_indication;
			public int video_object_layer_verid;
			public int video_object_layer_priority;
			public int newpred_enable;
			public int aspect_ratio_info;
			public int par_width;
			public int par_height;
			public int scalability;
			
			// Main VOL Header Contents
			public int video_object_layer_shape;
			public int video_object_layer_shape_extension;
			public int vop_time_increment_resolution;
			public int vop_time_increment;
			
			public int fixed_vop_time_increment;
			public int video_object_layer_width;
			public int video_object_layer_height;
			public int interlaced;
			public int obmc_disable; // always 1
			public int sprite_enable; // always 0 ?
			public int quant_precision;
			public int quant_type;
			public int bits_per_pixel;
			public int quarter_sample; // always 0
			public int resync_marker_disable;
			public int data_partitioned; // always 0
			public int reversible_vlc; // always 0
			
			// VOP header contents
			public int vop_coding_type; // 0 = I, 1 = P, 2 = B, 3 = S
			public int vop_rounding_type; /// for P VOP
			public int reduced_resolution_vop_enable;
			public int vop_reduced_resolution;
			public int change_conv_ratio_disable; /// for P, B and S VOP
			public int vop_constant_alpha;
			public int vop_constant_alpha_value;
			public int intra_dc_vlc_thr;
			public int vop_quant;
			public int vop_fcode_forward; /// for P, B and S VOP
			public int vop_fcode_backward; /// for B VOP
			public int vop_shape_coding_type;
			
			// Stuff for H.263 mode
			public int vop_id;
			
			public int vop_id_for_prediction;
			public int vop_id_for_prediction_indication;
			public int temporal_reference;
			public int split_screen_indicator;
			public int document_camera_indicator;
			public int full_picture_freeze_release;
			public int source_format;
			public int picture_coding_type;
			public int pei;
			public int psupp;
			public int gob_number;
			public int use_intra_dc_vlc;
			public int time_code;
			/// 5 bits + 6bits + 1bit
			/// for Multiplexer
			public int vop_time_increment_length;
			public int newpred_length;
			
			/// Sizes of vop's y, uv and shape data
			public int vop_totalsize_y;
			public int vop_totalsize_c;
			public int vop_totalsize;
			public int video_object_layer_width_c;
			public int video_object_layer_height_c;
			
			/// Used for resync marker and slice_header()
			public int mb_number;
			public int mb_number_len;
			public int resync_mark_len;
			public int mb_width;
			public int mb_height;
			public int bits_processed;
			
			/// Used for Adaptive First Intra Refresh
			public int p_vop_count;
		}
		
		public class BITMAPINFO
		{
			public AviRecord.BITMAPINFOHEADER bmiHeader;
			public AviRecord.RGBQUAD bmiColors;
			
			public BITMAPINFO()
			{
				bmiHeader = new AviRecord.BITMAPINFOHEADER();
				bmiColors = new AviRecord.RGBQUAD();
			}
		}
		
		public class RGBQUAD
		{
			public byte rgbBlue;
			public byte rgbGreen;
			public byte rgbRed;
			public byte rgbReserved;
		}
		
		public class BITMAPINFOHEADER
		{
			public long biSize;
			
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public long biCompression;
			public long biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public long biClrUsed;
			public long biClrImportant;
		}
	}
}
