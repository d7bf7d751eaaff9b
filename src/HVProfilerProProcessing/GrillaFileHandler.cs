/*
 * Parses a text recording file made of a "key: value" header, a line of channel names, and then
 * rows of whitespace-separated numbers, one column per channel. Assigning GrillaFile resets the
 * header and parses only the header, storing whether it is valid. Reading LoadGrillaData or
 * GrillaData opens the file again, parses the header again, and then loads the sample rows into
 * GrillaDataArray; the row count in NumData is reused once it is nonzero. A file is valid only if
 * it has more than two channels and a positive sample count, which is the sample rate times the
 * trace length in seconds.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Utility.Extensions;

namespace HVProfilerProProcessing
{
	internal class GrillaFileHandler
	{
		public class GrillaHeader
		{
			public bool FileIsValid;
			public string SiteID;
			public string Instrument;
			public int NumberOfChannels;
			public DateTime StartRecording;
			public DateTime EndRecording;
			public double Longitude;
			public double Latitude;
			public double Altitude;
			public int SampleRate;
			public int Duration;
			public int NumSamples;
		}


		private GrillaFileHandler.GrillaHeader MyGrillaHeader;
		private string MyGrillaFileName;
		public string[] ChannelNames;

		private int NumData;
		public double[,] GrillaDataArray;

		public string GrillaFile
		{
			// The order matters: a fresh header and a zeroed NumData stop counts from a previous
			// file being reused, and the file name must be set before ReadGrillaFile uses it.
			set
			{
				MyGrillaHeader = new GrillaHeader();
				InitialiseGrillaHeader();
				MyGrillaFileName = value;
				MyGrillaHeader.FileIsValid = ReadGrillaFile(false);
			}
			get
			{
				return MyGrillaFileName;
			}
		}

		public GrillaHeader GrillaFileHeader
		{
			get
			{
				return MyGrillaHeader;
			}
		}

		public int GrillaDataRead
		{
			get { return NumData; }
		}

		/// <summary>
		/// Returns -1 if the file is missing, the header is invalid, or the data read fails;
		/// otherwise it returns the number of sample rows loaded. Rows are loaded only while
		/// NumData is still 0.
		/// </summary>
		public int LoadGrillaData
		{
			get
			{
				if (!File.Exists(MyGrillaFileName) || !MyGrillaHeader.FileIsValid)
				return -1;
				else if (NumData == 0)
				{
					if (ReadGrillaFile(true))
					{
						return NumData;
					}
					else
					{
						return -1;
					}
				}
				else
				{
					return NumData;
				}
			}
		}

		public double[,] GrillaData
		{
			// Gives an empty 0×0 array whenever loading returns -1 or 0, so callers never see a
			// partly filled array from an invalid file.
			get
			{
				int reply = LoadGrillaData;
				if (reply > 0)
				{
					return GrillaDataArray;
				}
				else
				{
					return new double[0, 0];
				}
			}
		}

		/// <summary>
		/// These defaults stay in place for any header line that is absent from the file.
		/// </summary>
		private void InitialiseGrillaHeader()
		{
			MyGrillaHeader.FileIsValid = false;
			MyGrillaHeader.SiteID = "";
			MyGrillaHeader.Instrument = "";
			MyGrillaHeader.NumberOfChannels = 0;
			MyGrillaHeader.StartRecording = DateTime.MinValue;
			MyGrillaHeader.EndRecording = DateTime.MinValue;
			MyGrillaHeader.Longitude = -999;
			MyGrillaHeader.Latitude = -999;
			MyGrillaHeader.Altitude = -1e32;
			MyGrillaHeader.NumSamples = 0;
			MyGrillaHeader.Duration = 0;
			MyGrillaHeader.SampleRate = 0;
			NumData = 0;
		}

		private bool ReadGrillaFile(bool DoData)
		{
			string input;
			string[] blankSeparators = {" ", "\t"};
			string[] fieldSeparators = {":", "="};
			string[] traceLengthSeparators = {"h", "'"};
			int Hour = 0;
			int Minutes = 0;
			int Seconds = 0;
			bool FileValid = false;
			StreamReader sr = null;

			try
			{
				if (File.Exists(MyGrillaFileName))
				{
					sr = new StreamReader(MyGrillaFileName);
					while ((input = sr.ReadLine()) != null)
					{
						input = input.Trim();
						// Lines starting with a backslash or a slash count as comments.
						if (input.StartsWith("\\") || input.StartsWith("/") || input.Length == 0)
						{
							// Ignore comment strings or empty lines
							continue;
						}
						else if (input.StartsWith("Site ID") || input.StartsWith("Instrument") || input.StartsWith("Data format") || input.StartsWith("No. of channels") || input.StartsWith("Sampling rate") ||
							input.StartsWith("Trace length") || input.StartsWith("Latitude") || input.StartsWith("Longitude") || input.StartsWith("Altitude"))
						{
							// Splits at the first ':' or '=' only, so values that contain colons
							// stay whole. Keys are compared with Equals, so a space before the
							// separator stops the key from matching. "Data format" lines are
							// accepted but their value is ignored.
							string[] Response = input.Split(fieldSeparators, 2, StringSplitOptions.RemoveEmptyEntries);
							if (Response.Length == 2)
							{
								if (Response[0].Equals("Site ID"))
								{
									MyGrillaHeader.SiteID = Response[1];
								}
								else if (Response[0].Equals("Instrument"))
								{
									MyGrillaHeader.Instrument = Response[1];
								}
								else if (Response[0].Equals("No. of channels"))
								{
									int.TryParse(Response[1], out MyGrillaHeader.NumberOfChannels);
								}
								else if (Response[0].Equals("Trace length"))
								{
									// For example, "01h30'15" splits into 1, 30 and 15, giving a
									// Duration of (1*60+30)*60+15 = 5415 seconds. Any other number
									// of parts leaves Duration unchanged.
									string[] time = Response[1].Split(traceLengthSeparators, StringSplitOptions.RemoveEmptyEntries);
									if (time.Length == 3)
									{
										int.TryParse(time[0], out Hour);
										int.TryParse(time[1], out Minutes);
										int.TryParse(time[2], out Seconds);
										MyGrillaHeader.Duration = (Hour * 60 + Minutes) * 60 + Seconds;
									}
								}
								else if (Response[0].Equals("Latitude"))
								{
									// Converting through ASCII replaces every non-ASCII character,
									// such as a degree sign, with '?' before the text is decoded.
									// Unlike Longitude, this value is not trimmed.
									byte[] buffer = System.Text.Encoding.Unicode.GetBytes(Response[1]);
									byte[] result = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, buffer);
									char[] a = new char[System.Text.Encoding.ASCII.GetCharCount(result, 0, result.Length)];
									System.Text.Encoding.ASCII.GetChars(result, 0, result.Length, a, 0);
									string temp = new string(a);
									MyGrillaHeader.Latitude = WDUtils.decode_dms(temp, -1);
								}
								else if (Response[0].Equals("Longitude"))
								{
									byte[] buffer = System.Text.Encoding.Unicode.GetBytes(Response[1]);
									byte[] result = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, buffer);
									char[] a = new char[System.Text.Encoding.ASCII.GetCharCount(result, 0, result.Length)];
									System.Text.Encoding.ASCII.GetChars(result, 0, result.Length, a, 0);
									string temp = new string(a);
									temp = temp.Trim();
									MyGrillaHeader.Longitude = WDUtils.decode_dms(temp, 1);
								}
								else if (Response[0].StartsWith("Altitude"))
								{
									// Needs a "value unit" form such as "128 Hz"; a bare number
									// with no unit leaves the field unchanged.
									string[] valueAndUnit = Response[1].Split(blankSeparators, 2, StringSplitOptions.RemoveEmptyEntries);
									if (valueAndUnit.Length == 2)
									{
										double.TryParse(valueAndUnit[0], out MyGrillaHeader.Altitude);
									}
								}
								else if (Response[0].Equals("Sampling rate"))
								{
									string[] valueAndUnit = Response[1].Split(blankSeparators, 2, StringSplitOptions.RemoveEmptyEntries);
									if (valueAndUnit.Length == 2)
									{
										int.TryParse(valueAndUnit[0], out MyGrillaHeader.SampleRate);
									}
								}
							}
							continue;
						}
						else if (input.StartsWith("Start recording") || input.StartsWith("End recording"))
						{
							// Splitting at the first separator keeps the time "HH:mm:ss" together
							// in Response[1]. Lines whose value mentions UTC are skipped, so only
							// the other time lines set StartRecording and EndRecording.
							string[] Response = input.Split(fieldSeparators, 2, StringSplitOptions.RemoveEmptyEntries);
							if (!Response[1].Contains("UTC"))
							{
								if (Response[0].Equals("Start recording"))
								{
									MyGrillaHeader.StartRecording = Response[1].toDate("dd/MM/yy HH:mm:ss").Value;
								}
								else if (Response[0].Equals("End recording"))
								{
									MyGrillaHeader.EndRecording = Response[1].toDate("dd/MM/yy HH:mm:ss").Value;
								}
							}
							continue;
						}
						else if (input.StartsWith("NS") || input.StartsWith("EW") || input.StartsWith("aY") || input.StartsWith("aX") || input.StartsWith("aZ"))
						{
							// Parse the channel names
							if (MyGrillaHeader.NumberOfChannels > 0)
							{
								ChannelNames = input.Split(blankSeparators, MyGrillaHeader.NumberOfChannels, StringSplitOptions.RemoveEmptyEntries);
								if (ChannelNames.Length != MyGrillaHeader.NumberOfChannels)
								{
									MyGrillaHeader.NumberOfChannels = 0;
								}
								else
								{
									for (int i = 0; i < MyGrillaHeader.NumberOfChannels; i++)
									{
										if (ChannelNames[i] == "EW") ChannelNames[i] = "vX";
										if (ChannelNames[i] == "NS") ChannelNames[i] = "vY";
										if (ChannelNames[i] == "Z") ChannelNames[i] = "vZ";
									}
								}
							}
							break;
						}
					}
					// For example, 128 Hz × 5415 s gives 693120 expected rows.
					MyGrillaHeader.NumSamples = MyGrillaHeader.SampleRate * MyGrillaHeader.Duration;
					FileValid = true;
					
					if (MyGrillaHeader.NumberOfChannels <= 2 || !(MyGrillaHeader.NumSamples > 0))
					{
						FileValid = false;
					}

					// Read the data if requested and the file is valid
					if (DoData & FileValid)
					{
						// The array is sized from the header. Rows beyond NumSamples are ignored,
						// and so are rows whose column count is wrong or whose first field is not
						// numeric.
						GrillaDataArray = new double[MyGrillaHeader.NumSamples, MyGrillaHeader.NumberOfChannels];
						double d = 0;
						int errors = 0;
						// Initialize the number of data points to be read
						NumData = 0;
						while ((input = sr.ReadLine()) != null)
						{
							input = input.Trim();
							if (input.StartsWith("\\") || input.StartsWith("/") || input.Length == 0)
							{
								// Ignore comment strings or empty lines
							}
							else
							{
								string[] Response = input.Split(blankSeparators, MyGrillaHeader.NumberOfChannels, StringSplitOptions.RemoveEmptyEntries);
								if ((Response.Length == MyGrillaHeader.NumberOfChannels) && (NumData < MyGrillaHeader.NumSamples) && (double.TryParse(Response[0], out d)))
								{
									for (int i = 0; i < MyGrillaHeader.NumberOfChannels; i++)
									{
										// A non-numeric value in any column is stored as 0 and
										// counted. Any such error marks the file invalid, but the
										// array and NumData keep the rows that were read.
										if (!double.TryParse(Response[i], out d))
										{
											if (errors < 10)
											{
												errors++;
											}
											d = 0;
										}
										GrillaDataArray[NumData, i] = d;
									}
									NumData++;
								}
							}
						}
						if (errors > 0) FileValid = false;
					}
				}
			}
			catch (Exception e)
			{
				// Errors are shown to the user rather than thrown. The method then returns
				// whatever FileValid held when the exception happened.
				if (!string.IsNullOrEmpty(e.Message)) MessageBox.Show("Operation failed: " + e.Message, "Error reading Grill File", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				// The reader is closed on every path, including after an exception, so the file is
				// not left open.
				if (sr != null)
				{
					sr.Close();
					sr = null;
				}
			}
			return FileValid;
		}
	}
}
