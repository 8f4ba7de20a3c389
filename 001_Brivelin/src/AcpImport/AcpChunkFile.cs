using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Text;
using System.Collections.Generic;

using Brivelin.CyAEC.Model;
using Brivelin.CyGUI.Drawing;
using Brivelin.CyMath;
using Brivelin.CyMath.Geo2D;
using Brivelin.CyUtil;

namespace AcpImport {
	/// <summary>
	/// This class is used to read chunk files. It supports a standard
	/// reader, but several types of readers can be implemented for
	/// specialized reading operations.
	/// </summary>
	internal class AcpChunkFile : IDisposable {
		#region CHUNKS

		internal const uint
			id_CHUNK = 16U,
			id_CHUNK_ARCHITEKTUR = 0U,
			id_CHUNK_MODELL = 65536U,
			id_CHUNK_GEBAEUDETEILE = 67584U,
			id_CHUNK_GEBAEUDESTRUKTUR = 69632U,
			id_CHUNK_RAUM = 131072U,
			id_CHUNK_RAUMABFOLGE = 196608U,
			id_CHUNK_5FF1 = 262144U,
			id_CHUNK_RAUMABFOLGE_GK = 327680U,
			id_CHUNK_RAUMABFOLGENRAUM = 393216U,
			id_CHUNK_RAUMWIDMUNG = 524288U,
			id_CHUNK_NEBEN_AN_UEBER = 589824U,
			id_CHUNK_KENNZIFFER = 655360U,
			id_CHUNK_BEFESTIGUNGSEBENE = 720896U,
			id_CHUNK_INTERN = 786432U,
			id_CHUNK_MODELLTEILE = 1048576U,
			id_CHUNK_LINE_STYLE_DEF = 1114112U,
			id_CHUNK_LINE_DEF = 1179648U,
			id_CHUNK_LINIE = 1245184U,
			id_CHUNK_4FF1 = 1310720U,
			id_CHUNK_FULLHATCH_DEFINITION = 1376256U,
			id_CHUNK_FULLHATCH = 1441792U,
			id_CHUNK_POLYLINIE = 1507328U,
			id_CHUNK_EXTRUSION = 1572864U,
			id_CHUNK_SYMBOL = 1638400U,
			id_CHUNK_BEMASSUNG = 1703936U,
			id_CHUNK_BEMASSUNGSLINIE = 1769472U,
			id_CHUNK_HATCH_DEFINITION = 1835008U,
			id_CHUNK_HATCH_BLOCK = 1900544U,
			id_CHUNK_ELLIPSE_ARC = 1966080U,
			id_CHUNK_HATCH = 2031616U,
			id_CHUNK_SYMBOL_DEFINITION = 2097152U,
			Chunk = 2162688U,
			id_CHUNK_MATERIAL_ALT = 2228224U,
			id_CHUNK_FLAECHE = 2293760U,
			id_CHUNK_V_BALKEN = 2359296U,
			id_CHUNK_2FF1 = 2424832U,
			id_CHUNK_DBS_ELEMENT = 2490368U,
			id_CHUNK_TEXT_FORMAT = 2555904U,
			id_CHUNK_TEXT = 2621440U,
			id_CHUNK_MUSTER_FORMAT = 2686976U,
			id_CHUNK_MUSTER = 2752512U,
			id_CHUNK_DOKUMENTEN_FORMAT = 2818048U,
			id_CHUNK_DOKUMENTEN = 2883584U,
			id_CHUNK_SCHLUESSEL_ELEMENT = 2949120U,
			id_CHUNK_SCHLUESSEL_TEXT = 3014656U,
			id_CHUNK_MANUELLE_BEZIEHUNG = 3080192U,
			id_CHUNK_ANSICHT_3D_HEADER = 3145728U,
			id_CHUNK_ANSICHT_3D = 3211264U,
			id_CHUNK_OPTIK = 3276800U,
			id_CHUNK_NOCHMAL_FLAECHE = 3342336U,
			id_CHUNK_FLAECHE_V2 = 3407872U,
			id_CHUNK_KABEL = 3538942U,
			id_CHUNK_3FF1 = 3604480U,
			id_CHUNK_POLYLINIE_V2 = 3670016U,
			id_CHUNK_FLAECHE_V3 = 3735553U,
			id_CHUNK_RAUMWIDMUNG_V2 = 3801078U,
			id_CHUNK_ANSICHT_3D_V2 = 3866624U,
			id_CHUNK_MODELLTEILE_V2 = 3932160U,
			id_CHUNK_TEXT_V2 = 3997696U,
			id_CHUNK_OPTIK_V3 = 4063232U,
			id_CHUNK_KABEL_V2 = 4128757U,
			id_CHUNK_KENNZ_ELEMENT = 4194304U,
			id_CHUNK_DKA = 5242880U,
			id_CHUNK_GITTERUNG = 6291456U,
			id_CHUNK_FREISCHNITT = 7340032U,
			id_CHUNK_LAYER_DEFINITIONEN = 8323072U,
			id_CHUNK_REF2D = 8388608U,
			id_CHUNK_3DSIC = 8454144U,
			id_CHUNK_BAFPROJ = 8519680U,
			TextChunkBase = 327680U,
			id_CHUNK_ANBASOREF = 268435456U,
			id_CHUNK_INVALID = 805306367U,
			id_REC_10000 = 65536U,
			id_REC_20000 = 131072U,
			id_REC_30000 = 196608U,
			id_REC_40000 = 262144U,
			id_REC_50000 = 327680U,
			id_REC_60000 = 393216U,
			id_REC_70000 = 458752U,
			id_REC_80000 = 524288U,
			id_REC_90000 = 589824U,
			id_REC_90001 = 589825U,
			id_REC_90002 = 589826U,
			id_REC_90003 = 589827U,
			id_REC_90004 = 589828U,
			id_REC_A0000 = 655360U,
			id_REC_B0000 = 720896U,
			id_REC_C0000 = 786432U,
			id_REC_D0000 = 851968U,
			id_REC_E0000 = 917504U,
			id_REC_F0000 = 983040U,
			id_REC_1000 = 4096U,
			id_REC_2000 = 8192U,
			id_REC_1 = 1U,
			flag_0001 = 1U,
			flag_0002 = 2U,
			flag_0004 = 4U,
			flag_0008 = 8U,
			flag_0010 = 16U,
			flag_0020 = 32U,
			flag_0040 = 64U,
			flag_0080 = 128U,
			flag_0100 = 256U,
			flag_0200 = 512U,
			flag_0400 = 1024U,
			flag_0800 = 2048U,
			flag_1000 = 4096U,
			flag_2000 = 8192U;
		private bool disposed = false;
		private List<RecordBlock> rawChunks = new List<RecordBlock>();
		#endregion


		///
		/// CHUNKSUPER_HEADER
		///
		#region structCHUNK_HEADER

		internal struct ACP_HEADER {
			internal byte[] Id;
			internal ushort versionMinor;
			internal ushort versionMajor;
			internal uint fileLen;
			internal uint loadSteps;
			internal uint cntChunks;
			internal uint checksumChunks;
			internal byte[] reserve;
		}
		protected ACP_HEADER header;

		#endregion

		#region IDisposable
		protected virtual void Dispose(bool disposing) {
			if(!disposed) {
				if(disposing) {
					// Each slot is nulled before disposal, so the list never holds a disposed
					// block.
					for(int chunkId = 0; chunkId < rawChunks.Count; ++chunkId) {
						RecordBlock c = rawChunks[chunkId];
						rawChunks[chunkId] = null;
						c.Dispose();
					}
					rawChunks.Clear();
					// After disposal Chunks returns null.
					rawChunks = null;
				}

				disposed = true;
			}
		}

		public void Dispose() {
			this.Dispose(true);
		}
		#endregion


		#region Reading
		/// <summary>
		/// Retrieves the list of chunks obtained after reading a chunk file.
		/// </summary>
		public List<RecordBlock> Chunks {
			get {
				return rawChunks;
			}
		}

		/// <summary>
		/// Reads the chunk file provided by the reader parameter.
		/// </summary>
		/// <param name="reader">Valid <see cref="BinaryReader" /> instance that points at a chunk file.</param>
		/// <returns>
		/// Returns <b>true</b>, if the specified file is a valid chunk file; otherwise <b>false</b> is returned.
		/// </returns>
		public virtual bool ReadChunks(BinaryReader reader) {
			if(reader == null || reader.BaseStream == null)
				throw new BaseArgumentNullException("AcpChunkFile.Read(): br must not be null!");

			long savePos = reader.BaseStream.Position;
			rawChunks.Clear();

			try {
				if(!AcpChunkFile.ReadHeader(reader, out this.header)) {
					reader.BaseStream.Position = savePos;
					return false;
				}

				RecordBlock newChunk;
				// cntChunks comes from the header, so each chunk read first checks for the stream
				// end. A truncated file then fails instead of reading garbage.
				for(int chunkId = 0; chunkId < this.header.cntChunks; ++chunkId) {
					if(reader.BaseStream.Position >= reader.BaseStream.Length)
						throw new EndOfStreamException();
					newChunk = new RecordBlock();
					// On any chunk failure the stream is rewound to where reading began. Chunks
					// already added stay in rawChunks until the next call clears them.
					if(!newChunk.Read(reader)) {
						reader.BaseStream.Position = savePos;
						return false;
					}
					rawChunks.Add(newChunk);
				}
				return true;
			} catch(Exception ex) {
				Logging.Log(this, "Read(BinaryReader)", ex, LoggingType.Error);
				reader.BaseStream.Position = savePos;
				return false;
			}
		}

		/// <summary>
		/// Reads the chunk file provided by the inStream parameter.
		/// </summary>
		/// <param name="inStream">Valid <see cref="Stream" /> instance that points at a chunk file.</param>
		/// <returns>
		/// Returns <b>true</b>, if the specified file is a valid chunk file; otherwise <b>false</b> is returned.
		/// </returns>
		public bool ReadChunks(Stream inStream) {
			if(inStream == null)
				throw new BaseArgumentNullException("AcpChunkFile.Read(): inStream must not be null!");

			// Streams with 100 bytes or fewer left are rejected before parsing.
			if(inStream.Position + 100 >= inStream.Length)
				return false;

			BinaryReader reader = null;
			try {
				reader = new BinaryReader(inStream, System.Text.Encoding.Default);
				if(!ReadChunks(reader))
					return false;

				return true;
			} catch(Exception ex) {
				Logging.Log(this, "Read(Stream)", ex, LoggingType.Error);
				return false;
			} finally {
				// Closing the BinaryReader also closes inStream, so callers cannot reuse the
				// stream afterwards.
				if(reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Reads the chunk file given by the filename parameter.
		/// </summary>
		/// <param name="filename">Specifies a valid ACP chunk file.</param>
		/// <returns>
		/// Returns <b>true</b>, if the specified file is a valid chunk file; otherwise <b>false</b> is returned.
		/// </returns>
		public virtual bool ReadChunks(string filename) {
			if(filename == null || filename.Length == 0)
				throw new BaseArgumentNullException("AcpChunkFile.Read(): fileName must not be null!");

			Stream file = null;
			try {
				if(!System.IO.File.Exists(filename))
					return false;

				file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				bool readState = ReadChunks(file);
				file.Close();
				return readState;
			} catch(Exception ex) {
				Logging.Log(this, "Read(string)", ex, LoggingType.Error);
				if(file != null)
					file.Close();
				return false;
			}
		}

		/// <summary>
		/// Reads the chunk header from the current position of the input stream.
		/// </summary>
		/// <param name="reader">Valid <see cref="BinaryReader" /> instance pointing at a valid chunk file.</param>
		/// <returns>
		/// Returns <b>true</b>, if the header is valid; otherwise <b>false</b> is returned.
		/// </returns>
		public static bool ReadHeader(BinaryReader reader, out ACP_HEADER header) {

			// Read the eyecatcher.
			header.Id = reader.ReadBytes(16);
			StringBuilder sb = new StringBuilder();
			for(int ii = 0; ii < 16; ++ii)
				sb.Append((char)header.Id[ii]);
			string eyecatcher = sb.ToString();

			// Check eyecatcher.
			if(string.Compare(eyecatcher, "ArCon - Projekt") != 0) {
				// Fields are zeroed because an out struct must be fully assigned before returning.
				header.versionMinor = 0;
				header.versionMajor = 0;
				header.fileLen = 0;
				header.loadSteps = 0;
				header.cntChunks = 0;
				header.checksumChunks = 0;
				header.reserve = null;
				return false;
			}

			// Read the rest of the chunk container header.
			header.versionMinor = reader.ReadUInt16();
			header.versionMajor = reader.ReadUInt16();
			header.fileLen = reader.ReadUInt32();
			header.loadSteps = reader.ReadUInt32();
			header.cntChunks = reader.ReadUInt32();
			header.checksumChunks = reader.ReadUInt32();
			header.reserve = reader.ReadBytes(64);

			return true;
		}

		/// <summary>
		/// Reads the preview (icon) information from a chunk container file.
		/// <para>Returns a <see cref="PreviewInfo" /> structure, if the file is a valid
		/// chunk container file, which contains icon information; otherwise <b>null</b>
		/// is returned.</para>
		/// </summary>
		/// <param name="reader">Valid <see cref="BinaryReader" /> instance pointing at a valid chunk file.</param>
		/// <param name="fileName">Specifies the name of the file, which is required to return a valid PreviewInfo structure.</param>
		public static PreviewInfo ReadPreviewInfo(BinaryReader reader, string fileName) {
			if(reader == null || reader.BaseStream == null || !reader.BaseStream.CanRead)
				return null;

			string iconFileName = string.Empty;
			Bitmap rasterImage = null;
			Bitmap iconImage = null;

			try {
				// Basic chunk container informations
				// Id (16 bytes), Vers. (4 bytes), File len. (4 bytes), Load steps (4 bytes)
				// Cnt. chunks (4 bytes), Chunk ckecksum (4 bytes), Reserve (64 bytes)
				//
				// Preview info
				// Num chunks (4 bytes), String info (2x4 bytes, defining the length of
				// the following string chunks, this time Only one string / (Pro / FileName)

				// Skip a fixed length.
				reader.ReadInt32();
				// The Int32 plus 12 bytes jump past the 16-byte id of the container header. It is
				// assumed that the reader starts at the beginning of the file.
				reader.BaseStream.Position += 12;

				// Get the length of the first string (file name).
				uint fileNameLen = reader.ReadUInt32();
				
				// Get the sizes of the raster and icon images.
				uint rasterLen = reader.ReadUInt32();
				uint iconLen = reader.ReadUInt32();

				long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
				// The sum is done in long so three large uint lengths cannot overflow before the
				// bounds check.
				if((long)fileNameLen + rasterLen + iconLen > remaining)
					throw new EndOfStreamException();

				// Read the file name, if any.
				if(fileNameLen > 1)
					iconFileName = new String(reader.ReadChars((int)fileNameLen));
				else
					reader.BaseStream.Position += fileNameLen;

				// Read the raster image if available.
				if(rasterLen > 0) {
					// The final true makes the buffer publicly visible. The bitmap reads from the
					// stream as long as it lives, so the stream is closed only with a converted copy.
					MemoryStream stream = new MemoryStream(reader.ReadBytes((int)rasterLen), 0, (int)rasterLen, false, true);
					rasterImage = new Bitmap(stream);

					// Indexed 8-bit images are redrawn as 24bpp. If conversion fails, the original
					// indexed bitmap is kept.
					if(rasterImage.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed) {
						Bitmap convertedImage = ConvertTo24bpp(rasterImage);
						if(convertedImage != null) {
							rasterImage.Dispose();
							stream.Close();
							rasterImage = convertedImage;
						}
					}
				}
				// Read the icon image if available.
				if(iconLen > 0) {
					MemoryStream stream = new MemoryStream(reader.ReadBytes((int)iconLen), 0, (int)iconLen, false, true);
					iconImage = new Bitmap(stream);

					if(iconImage.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed) {
						Bitmap convertedImage = ConvertTo24bpp(iconImage);
						if(convertedImage != null) {
							iconImage.Dispose();
							stream.Close();
							iconImage = convertedImage;
						}
					}
				}
			} catch(Exception ex) {
				Logging.Log(null, "ReadPreviewInfo", ex, LoggingType.Error);
				if(rasterImage != null)
					rasterImage.Dispose();
				return null;
			}

			// Falls back to the caller's file name when the file holds no name of its own.
			if(string.IsNullOrEmpty(iconFileName))
				iconFileName = fileName;

			return new PreviewInfo(iconFileName, rasterImage, iconImage);
		}

		/// <summary>
		/// Returns an initialized <see cref="BinaryReader" /> instance.
		/// </summary>
		/// <param name="fileName">Specifies a valid ACP file.</param>
		/// <returns>
		/// Returns a readable BinaryReader instance, if the specified file could be opened;
		/// otherwise <b>null</b> is returned.
		/// </returns>
		public static BinaryReader OpenRead(string fileName) {
			if(fileName == null || fileName.Length == 0)
				throw new BaseArgumentNullException("AcpChunkFile.OpenRead(string): fileName must be valid!");

			Stream inFile = null;
			try {
				if(!System.IO.File.Exists(fileName))
					return null;

				inFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				// The caller owns the returned reader and must close it, which also closes the
				// file.
				BinaryReader reader = new BinaryReader(inFile, System.Text.Encoding.Default);

				return reader;
			} catch(Exception ex) {
				Logging.Log(null, "AcpChunkFile.OpenRead(string)", ex, LoggingType.Error);
				if(inFile != null)
					inFile.Close();
			}

			return null;
		}
		#endregion


		#region Stream ReadFunctions
		internal static bool ReadBool(BinaryReader sr) { return (sr.ReadInt32() != 0); }

		internal static string ReadString(BinaryReader sr, int length) {
			// Return a string containing all characters.
			return new string(sr.ReadChars(length));
		}

		internal static string ReadFixedString(BinaryReader sr, int length) {
			// Requests the bytes, which are characters, from the stream.
			string tmpStr = new string(sr.ReadChars(length));

			// Search for the EOS character in the string.
			int firstZeroByte = tmpStr.IndexOf('\0');

			if(firstZeroByte >= 0)
				// Return the string without the EOS character.
				return tmpStr.Substring(0, firstZeroByte);
			else
				// Return the whole string.
				return tmpStr;
		}

		internal static Vector2 ReadVector2(BinaryReader sr) {
			Vector2 val = new Vector2();
			val.x = Util.Round(sr.ReadSingle());
			val.y = Util.Round(sr.ReadSingle());

			return val;
		}

		internal static Vector3 ReadVector3(BinaryReader sr) {
			Vector3 val = new Vector3();
			val.x = Util.Round(sr.ReadSingle());
			val.y = Util.Round(sr.ReadSingle());
			val.z = Util.Round(sr.ReadSingle());

			return val;
		}

		internal static Color ReadColorRgb(BinaryReader sr) {
			// Each channel is clamped to 0..1 before scaling. For example, 0.5 gives 127.5, which
			// is rounded by Util to 128 (or 127 under banker's rounding). Values like 1.2 cap at
			// 255.
			float r = Util.Min(Util.Max(0.0f, sr.ReadSingle()), 1.0f) * 255;
			float g = Util.Min(Util.Max(0.0f, sr.ReadSingle()), 1.0f) * 255;
			float b = Util.Min(Util.Max(0.0f, sr.ReadSingle()), 1.0f) * 255;
			return Color.FromArgb(
				Util.RoundToInt(Util.Round(r)),
				Util.RoundToInt(Util.Round(g)),
				Util.RoundToInt(Util.Round(b)));
		}

		internal static Color ReadColorArgb(BinaryReader sr) {
			byte r = sr.ReadByte();
			byte g = sr.ReadByte();
			byte b = sr.ReadByte();
			byte a = sr.ReadByte();

			// The stored fourth byte is inverted into alpha. For example, 0 gives fully opaque
			// (255) and 255 gives fully transparent.
			return Color.FromArgb(255 - a, r, g, b);
		}

		internal static TextData ReadTextData(BinaryReader sr) {
			double rot;
			return ReadTextDataWithAngle(sr, out rot);
		}

		internal static TextData ReadTextDataWithAngle(BinaryReader sr, out double rot) {
			TextData tmpTextData = new TextData();

			int height = sr.ReadInt32();
			// Skip length of expression string in chars.
			sr.BaseStream.Position += 4;
			// Skip line width in millimeters.
			sr.BaseStream.Position += 4;
			// Skip dot size, i.e. line spacing in % of orientation.
			sr.BaseStream.Position += 4;
			int fontWeight = sr.ReadInt32();
			byte italic = sr.ReadByte();
			byte underline = sr.ReadByte();
			byte strikeout = sr.ReadByte();
			// Skip font charset.
			sr.BaseStream.Position++;
			// Skip font pitch and family.
			sr.BaseStream.Position++;
			// Skip horizontal alignment.
			sr.BaseStream.Position++;
			// Skip vertical alignment.
			sr.BaseStream.Position++;
			// Skip fixed height.
			sr.BaseStream.Position++;

			// Worked example: a stored height of -40 gives 40 / 96 * 72 / 3.2 = 9.375. The sign is
			// dropped by Math.Abs.
			tmpTextData.Height = (float)Math.Abs(height) / 96F * 72F / 3.2f;
			tmpTextData.Style = System.Drawing.FontStyle.Regular;
			// Weights above 400 count as bold. For example, 401 is bold and 400 stays regular.
			if(fontWeight > 400)
				tmpTextData.Style |= System.Drawing.FontStyle.Bold;
			if(italic > 0)
				tmpTextData.Style |= System.Drawing.FontStyle.Italic;
			if(underline > 0)
				tmpTextData.Style |= System.Drawing.FontStyle.Underline;
			if(strikeout > 0)
				tmpTextData.Style |= System.Drawing.FontStyle.Strikeout;
			string familyName = ReadFixedString(sr, 32);
			InstalledFontCollection installedFonts = new InstalledFontCollection();
			string instFontName;
			// The family name is kept only when an installed font matches it case-insensitively.
			// Otherwise FamilyName is left at the TextData default.
			foreach(System.Drawing.FontFamily fontFamily in installedFonts.Families) {
				instFontName = fontFamily.Name.Trim();
				if(string.Compare(instFontName, familyName, true) == 0) {
					tmpTextData.FamilyName = instFontName;
					break;
				}
			}
			installedFonts.Dispose();
			tmpTextData.Color = AcpChunkFile.ReadColorArgb(sr);

			// Only codes 1 to 3 give quarter turns in radians, from pi/2 up to 3pi/2. Any other
			// value leaves rot at 0.
			int angle = sr.ReadInt32();
			rot = 0.0;
			if(angle == 1)
				rot = 90.0 * (System.Math.PI / 180.0);
			else if(angle == 2)
				rot = 180.0 * (System.Math.PI / 180.0);
			else if(angle == 3)
				rot = 270.0 * (System.Math.PI / 180.0);

			return tmpTextData;
		}

		internal static Poly2 ReadPoly(BinaryReader sr, LineProperties lineStyle) {
			if(sr == null || sr.BaseStream == null || !sr.BaseStream.CanRead)
				return null;

			long pos = sr.BaseStream.Position;

			// The record starts with an Int32 size and an Int32 that is read but never used; only
			// sizes listed under id_REC_1 in ChunkRecordSizes (currently 20) are accepted.
			int recSize = sr.ReadInt32();
			int dummy = sr.ReadInt32();
			if(!AcpChunkFile.IsValidRecordSize(recSize, id_REC_1)) {
				// On a bad size, probe forward one byte at a time from the record start, up to 64
				// offsets, for an Int32 matching a listed size. The reader is then just past that
				// size, so the second Int32 is read again to realign with the colour field.
				recSize = AcpChunkFile.SearchValidRecordSize(sr, pos, id_REC_1);
				if(recSize < 0)
					return null;
				dummy = sr.ReadInt32();
			}

			Color color = AcpChunkFile.ReadColorArgb(sr);
			int lineType = sr.ReadInt32();
			int numVertices = sr.ReadInt32();
			// Each vertex is two Singles (8 bytes). A negative count, or one that would run past
			// the stream end, rejects the record before any allocation or reading.
			if(numVertices < 0 || (long)numVertices * 8 > sr.BaseStream.Length - sr.BaseStream.Position)
				return null;

			if(lineStyle != null) {
				lineStyle.LineColor = color;
				lineStyle.PenStyle = GetPenStyle(lineType);
			}

			Poly2 poly = new Poly2();
			// Polygons from this record are always marked closed, whatever the line type.
			poly.Closed = true;
			for(int vtx = 0; vtx < numVertices; ++vtx)
				poly.AddPoint(AcpChunkFile.ReadVector2(sr));

			return poly;
		}

		internal static Matrix4 ReadMatrix(BinaryReader sr) {
			Vector3 scale = AcpChunkFile.ReadVector3(sr);
			double orientation = Util.Round(sr.ReadSingle());
			Vector3 position = AcpChunkFile.ReadVector3(sr);

			// Order is scale, then rotate about Z by the negated stored angle, then translate.
			// Reordering would move or distort the placed object.
			Matrix4 matrix = Matrix4.Scaling(scale.x, scale.y, scale.z);
			matrix.PostConcat(Matrix4.RotationZ(-orientation));
			matrix.PostTranslate(position);

			return matrix;
		}

		internal static void SkipDoubles(BinaryReader sr, System.Int32 num) {
			SkipBytes(sr, num * 8);
		}

		internal static void SkipFloats(BinaryReader sr, System.Int32 num) {
			SkipBytes(sr, num * 4);
		}

		internal static void SkipInts(BinaryReader sr, int num) {
			SkipBytes(sr, num * 4);
		}

		internal static void SkipIntsTwice(BinaryReader sr, int num) {
			SkipInts(sr, num);
		}

		internal static void SkipEightBytes(BinaryReader sr) {
			SkipBytes(sr, 8);
		}

		internal static void SkipTwelveBytes(BinaryReader sr) {
			SkipBytes(sr, 12);
		}

		internal static void SkipRecord47(BinaryReader sr) {
			SkipBytes(sr, 47);
		}

		internal static void SkipRecord68(BinaryReader sr) {
			SkipBytes(sr, 68);
		}

		internal static void SkipBlock28(BinaryReader sr) {
			SkipBytes(sr, 28);
		}
		#endregion

		protected static Bitmap ConvertTo24bpp(System.Drawing.Image srcImage) {
			try {
				// The new bitmap is drawn at 1:1 with nearest-neighbour sampling and SourceCopy,
				// so pixel values are copied without blending.
				Bitmap imageNew = new Bitmap(srcImage.Width, srcImage.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				Graphics graph = Graphics.FromImage(imageNew);

				graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.AssumeLinear;
				graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
				graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
				graph.PageUnit = System.Drawing.GraphicsUnit.Pixel;
				graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

				graph.DrawImageUnscaled(srcImage, 0, 0, srcImage.Width, srcImage.Height);
				graph.Dispose();

				return imageNew;
			} catch(Exception ex) {
				Logging.Log(null, "ConvertTo24bpp", ex, LoggingType.Error);
			}

			return null;
		}

		/// <summary>
		/// Unknown codes, including 0, map to PenStyle.None.
		/// </summary>
		protected static PenStyle GetPenStyle(int gdiValue) {
			switch(gdiValue) {
				case 1:
					return PenStyle.Dash;
				case 2:
					return PenStyle.DashDot;
				case 3:
					return PenStyle.DashDotDot;
				case 4:
					return PenStyle.Dot;
				default:
					return PenStyle.None;
			}
		}

		protected static FillStyle GetFillStyle(int gdiValue) {
			switch(gdiValue) {
				case 6:
					return FillStyle.Hatch;
				case 7:
					return FillStyle.Bitmap;
				default:
					return FillStyle.Solid;
			}
		}

		/// <summary>
		/// Code 3 and every unknown code fall back to BackwardDiagonal.
		/// </summary>
		protected static System.Drawing.Drawing2D.HatchStyle GetHatchStyle(int gdiValue) {
			switch(gdiValue) {
				case 0:
					return System.Drawing.Drawing2D.HatchStyle.Horizontal;
				case 1:
					return System.Drawing.Drawing2D.HatchStyle.Vertical;
				case 2:
					return System.Drawing.Drawing2D.HatchStyle.ForwardDiagonal;
				case 4:
					return System.Drawing.Drawing2D.HatchStyle.Cross;
				case 5:
					return System.Drawing.Drawing2D.HatchStyle.DiagonalCross;
				default:
					return System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal;
			}
		}

		/// <summary>
		/// Bits 0x0002, 0x0010, 0x0100 and 0x0400 are not mapped and are dropped.
		/// </summary>
		protected static RoomLabelProperties.RoomLabelFlags GetRoomLabelFlags(int acpValue) {
			RoomLabelProperties.RoomLabelFlags flags = (RoomLabelProperties.RoomLabelFlags)0;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_0001))
				flags |= RoomLabelProperties.RoomLabelFlags.Nummer;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_0004))
				flags |= RoomLabelProperties.RoomLabelFlags.Name;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_0008))
				flags |= RoomLabelProperties.RoomLabelFlags.Funktion;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_0020))
				flags |= RoomLabelProperties.RoomLabelFlags.LurmpelWeite;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_0040))
				flags |= RoomLabelProperties.RoomLabelFlags.BelegungOben;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_0080))
				flags |= RoomLabelProperties.RoomLabelFlags.UmgebungsMedium;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_0200))
				flags |= RoomLabelProperties.RoomLabelFlags.LuftAusgang;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_0800))
				flags |= RoomLabelProperties.RoomLabelFlags.LuftFeuchte;
			if(FlagSet.AnyFlagsSet(acpValue, (int)AcpChunkFile.flag_1000))
				flags |= RoomLabelProperties.RoomLabelFlags.Temperatur;
			return flags;
		}

		protected static void SkipBytes(BinaryReader reader, int nBytes) {
			if(reader == null || reader.BaseStream == null)
				return;

			try {
				// Skips that would pass the stream end are silently ignored and the position stays
				// unchanged. Callers cannot tell a short skip from a done one.
				if(nBytes <= (reader.BaseStream.Length - reader.BaseStream.Position))
					reader.BaseStream.Position += nBytes;
			} catch(Exception e) {
				Logging.Log(null, "SkipBytes", e, LoggingType.Error);
			}
		}

		protected static bool IsValidRecordSize(int recSize, uint chunkID) {
			// Chunk ids without an entry in ChunkRecordSizes never validate, so every size is
			// rejected for them.
			if(!ChunkRecordSizes.ContainsKey(chunkID))
				return false;

			List<int> recordLengthList = ChunkRecordSizes[chunkID];
			return recordLengthList.Contains(recSize);
		}

		protected static int SearchValidRecordSize(BinaryReader reader, long inPos, uint chunkID) {
			if(reader == null || reader.BaseStream == null || !reader.BaseStream.CanRead)
				return -1;

			if(!ChunkRecordSizes.ContainsKey(chunkID))
				return -1;
			List<int> recordLengthList = ChunkRecordSizes[chunkID];

			bool okState;
			int recSize;
			long readCounter = 0;

			try {
				do {
					// Offsets start at inPos + 1, so the original position is never re-tested; the
					// last probe is at inPos + 64. Reading past the end throws, which ends the
					// search with -1.
					reader.BaseStream.Position = inPos + ++readCounter;
					recSize = reader.ReadInt32();
					okState = recordLengthList.Contains(recSize);
				} while(!okState && readCounter < 64);
			} catch(Exception ex) {
				Logging.Log(null, ex);
				return -1;
			}

			if(!okState)
				return -1;

			return recSize;
		}

		protected static bool IsValidRecordSize(int recSize, int[] recLengths) {
			foreach(int currLength in recLengths)
				if(recSize == currLength)
					return true;

			return false;
		}

		protected static int SeekValidRecordSize(BinaryReader reader, int[] recLengths, int seekLimit) {
			if(reader == null || reader.BaseStream == null || !reader.BaseStream.CanRead)
				return -1;

			long initialPos = reader.BaseStream.Position;
			int recSize;
			long readCounter = 0;
			try {
				bool validSize;
				do {
					// Unlike SearchValidRecordSize, this returns the last Int32 read even if no
					// match was found within seekLimit probes. Callers must validate the result
					// again. The stream is left just after the probed value.
					reader.BaseStream.Position = initialPos + ++readCounter;
					recSize = reader.ReadInt32();
					validSize = AcpChunkFile.IsValidRecordSize(recSize, recLengths);
				} while(!validSize && readCounter < seekLimit);
			} catch(Exception ex) {
				Logging.Log(null, ex);
				return -1;
			}

			return recSize;
		}

		internal static SortedDictionary<uint, List<int>> ChunkRecordSizes = CreateChunkRecordDictionary();

		private static SortedDictionary<uint, List<int>> CreateChunkRecordDictionary() {
			SortedDictionary<uint, List<int>> dict = new SortedDictionary<uint, List<int>>();
			List<int> listRecordLengths;

			// Record id 1
			listRecordLengths = new List<int>(1);
			// Used by ReadPoly, whose records have no chunk constant of their own.
			listRecordLengths.Add(20);
			dict.Add(id_REC_1, listRecordLengths);
			// CHUNK_FULLHATCH
			listRecordLengths = new List<int>(2);
			listRecordLengths.Add(20);
			listRecordLengths.Add(24);
			dict.Add(id_CHUNK_FULLHATCH, listRecordLengths);
			// CHUNK_LINE_DEF
			listRecordLengths = new List<int>(4);
			listRecordLengths.Add(96);
			listRecordLengths.Add(124);
			listRecordLengths.Add(128);
			listRecordLengths.Add(160);
			dict.Add(id_CHUNK_LINE_DEF, listRecordLengths);
			// CHUNK_4FF1 and CHUNK_SCHLUESSEL_TEXT
			listRecordLengths = new List<int>(1);
			listRecordLengths.Add(12);
			dict.Add(id_CHUNK_4FF1, listRecordLengths);
			// Both ids share one list instance, so adding a length here changes both.
			dict.Add(id_CHUNK_SCHLUESSEL_TEXT, listRecordLengths);

			return dict;
		}
	}
}
