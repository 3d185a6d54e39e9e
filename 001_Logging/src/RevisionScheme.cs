/*
 * Loads revision-naming rules from configuration files and answers two questions about a revision
 * string: whether it is valid, and what revision follows it. AdvRevSchemeEnabled, read once
 * through GetOption, decides which file is parsed. One choice is a key=value file describing three
 * tiers: pre-release, major, and minor, where a minor revision is written as major, separator,
 * minor. The other is a plain line list. Loading happens lazily, once, on first access to any
 * list, flag, separator or FirstRev property. The Is* checks then gate the GetNext* methods, and
 * GetNextMajorRelease and GetNextMinorRelease reuse them to classify the input before stepping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

public class RevisionScheme
{
	/// <summary>
	/// Set at the start of LoadRevScheme and never cleared, so a load that finds no file is not
	/// retried and the field defaults below stay in effect for the object's lifetime.
	/// </summary>
	private bool RevSchemeLoaded;
	private string _advRevFile;
	private string _simpleRevFile;
	/// <summary>
	/// Null means the option has not been read yet; the getter replaces it with true or false on
	/// first access, so it is never null afterwards.
	/// </summary>
	private bool? _advRevSchemeEnabled;
	private bool? _configRevsEnabled;
	private List<string> _simpleRevList = new List<string>();
	private List<string> _preReleaseRevList = new List<string>();
	private List<string> _majorReleaseRevList = new List<string>();
	private List<string> _minorReleaseRevList = new List<string>();
	private bool _preReleaseEnabled;
	private bool _majorReleaseEnabled;
	private bool _minorReleaseEnabled;
	/// <summary>
	/// Defaults that survive when the advanced file has no REV_SEPARATOR line, or when no list
	/// supplies a first entry.
	/// </summary>
	private string _sepChar = ".";
	private string _firstRev = "00";

    #region "Properties"

    private string AdvRevFile
	{
		get
		{
			// A null, empty or whitespace-only cached path causes the path to be rebuilt from the
			// PAR_DIR option; otherwise the cached value is returned without calling GetOption.
			if (_advRevFile == null || string.IsNullOrEmpty(_advRevFile) || string.IsNullOrWhiteSpace(_advRevFile))
			{
				SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
				_advRevFile = Path.Combine(SharedCode.MyMwPdmApi.GetOption("PAR_DIR"), "ADV_REVISION.PAR");
				SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			}

			return _advRevFile;
		}
	}

	private string SimpleRevFile
	{
		get
		{
			if (_simpleRevFile == null || string.IsNullOrEmpty(_simpleRevFile) || string.IsNullOrWhiteSpace(_simpleRevFile))
			{
				SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
				_simpleRevFile = Path.Combine(SharedCode.MyMwPdmApi.GetOption("LST_DIR"), "REVISION.LST");
				SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			}

			return _simpleRevFile;
		}
	}

	public bool? AdvRevSchemeEnabled
	{
		get
		{
			if (_advRevSchemeEnabled == null)
			{
				SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
				// ToUpper makes the match case-insensitive, so "yes" becomes "YES" and enables the
				// scheme; any value outside the five listed, including an empty string, yields
				// false.
				string strOption = SharedCode.MyMwPdmApi.GetOption("USE_CUSTOMIZED_SCRIPT_ON_NEW_REVISION").ToUpper();

				switch (strOption)
				{
					case "1":
					case "TRUE":
					case "YES":
					case "T":
					case "Y":
						_advRevSchemeEnabled = true;
						break;
					default:
						_advRevSchemeEnabled = false;
						break;

				}
				SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			}
			return _advRevSchemeEnabled;
		}
	}

	public bool? ConfigRevsEnabled
	{
		get
		{
			if (_configRevsEnabled == null)
			{
				SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
				// Starts false and becomes true only when both options mean true; the second
				// option is read only if the first one does.
				_configRevsEnabled = false;
				string strOption = SharedCode.MyMwPdmApi.GetOption("SAVE_CONFIGURATIONS_AS_DISTINCT_RECORDS");
				if (SharedCode.General_Library.StringMeansTrue(strOption))
				{
					strOption = SharedCode.MyMwPdmApi.GetOption("OK_CONFIGURATION_REVISION");
					if (SharedCode.General_Library.StringMeansTrue(strOption))
					{
						_configRevsEnabled = true;
					}
				}
				SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			}
			return _configRevsEnabled;
		}
	}

	/// <summary>
	/// Each list and flag getter triggers the one-time load. The list returned is the field itself,
	/// so a caller that modifies it changes what later checks see.
	/// </summary>
	public List<string> SimpleRevList
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _simpleRevList;
		}
	}
	public List<string> PreReleaseRevList
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _preReleaseRevList;
		}
	}

	public List<string> MajorReleaseRevList
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _majorReleaseRevList;
		}
	}

	public List<string> MinorReleaseRevList
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _minorReleaseRevList;
		}
	}

	public bool PreReleaseEnabled
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _preReleaseEnabled;
		}
	}
	public bool MajorReleaseEnabled
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _majorReleaseEnabled;
		}
	}
	public bool MinorReleaseEnabled
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _minorReleaseEnabled;
		}
	}

	public string SeparatorCharacter
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _sepChar;
		}
	}

	public string FirstRev
	{
		get
		{
			if (RevSchemeLoaded == false)
			{
				LoadRevScheme();
			}
			return _firstRev;
		}
	}

	#endregion

	private void LoadRevScheme()
	{
		// The flag is set before loading because the loaders read SimpleRevList,
		// PreReleaseEnabled, FirstRev and similar properties, which would otherwise call back into
		// LoadRevScheme.
		RevSchemeLoaded = true;
		// Only one loader runs. In advanced mode the simple list stays empty, and in simple mode
		// the three tier lists stay empty with their flags false.
		if (AdvRevSchemeEnabled == true)
		{
			LoadAdvancedRevScheme();
		}
		else
		{
			LoadSimpleRevScheme();
		}
	}

	private void LoadSimpleRevScheme()
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

		if (File.Exists(SimpleRevFile))
		{
			StreamReader srReader = null;
			try
			{
				srReader = new StreamReader(SimpleRevFile, Encoding.ASCII);
			}
			catch (Exception Ex)
			{
				SharedCode.Log.WriteError(Ex, "Unable to read simple rev file: " + SimpleRevFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
				srReader = null;
			}

			if (srReader != null)
			{
				while (!srReader.EndOfStream)
				{
					string strLine = srReader.ReadLine();
					// Tabs become spaces and the line is trimmed, so whitespace-only lines are
					// dropped and "\tA\t" is stored as "A". A line whose first remaining character
					// is ';' is treated as a comment and skipped; inner spaces are kept.
					if (strLine.Length > 0)
					{
						strLine = strLine.Replace("\t", " ");
						strLine = strLine.Trim();
						if (strLine.Length > 0 && strLine.Substring(0, 1) != ";")
						{
							_simpleRevList.Add(strLine);
						}
					}
				}
				srReader.Close();
			}
		}
		else
		{
			SharedCode.Log.WriteError("Unable to find simple rev file " + SimpleRevFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
		}
		// FirstRev becomes the first entry kept from the file, which IsValidRelease and
		// GetNextSimpleRelease treat as a pattern seed when it is the only entry; an empty list
		// leaves "00".
		if (SimpleRevList.Count > 0)
		{
			_firstRev = SimpleRevList[0];
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
	}

	private void LoadAdvancedRevScheme()
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

		if (File.Exists(AdvRevFile))
		{
			StreamReader srReader = null;
			try
			{
				srReader = new StreamReader(AdvRevFile, Encoding.ASCII);
			}
			catch (Exception Ex)
			{
				SharedCode.Log.WriteError(Ex, "Unable to read advanced rev file: " + AdvRevFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
				srReader = null;
			}

			if (srReader != null)
			{
				while (!srReader.EndOfStream)
				{
					string strLine = srReader.ReadLine();
					if (strLine.Length > 0)
					{
						strLine = strLine.Replace("\t", " ");
						strLine = strLine.Trim();
						if (strLine.Length > 0 && strLine.Substring(0, 1) != ";")
						{
							// Lines without '=' are ignored. A line with two or more '=' splits
							// into more than two parts and is also ignored. Keys are not trimmed,
							// so "REV_SEPARATOR = ." gives the key "REV_SEPARATOR " and matches no
							// case.
							if (strLine.IndexOf("=") >= 0)
							{
								List<string> LineParts = new List<string>(strLine.Split(new[] { "=" }, System.StringSplitOptions.None));
								if (LineParts.Count == 2)
								{
									string strOption = LineParts[0];
									string strOptVal = LineParts[1];

									// Keys are matched case-insensitively and unknown keys are
									// skipped. When a key repeats, the later line overwrites the
									// earlier value or list.
									switch (strOption.ToUpper())
									{
										case "REV_PHASE_A":
											switch (strOptVal.ToUpper())
											{
												case "1":
												case "TRUE":
												case "YES":
												case "T":
												case "Y":
													_preReleaseEnabled = true;
													break;
												default:
													_preReleaseEnabled = false;
													break;
											}
											break;
										case "REV_PHASE_B":
											switch (strOptVal.ToUpper())
											{
												case "1":
												case "TRUE":
												case "YES":
												case "T":
												case "Y":
													_majorReleaseEnabled = true;
													break;
												default:
													_majorReleaseEnabled = false;
													break;
											}
											break;
										case "REV_PHASE_C":
											switch (strOptVal.ToUpper())
											{
												case "1":
												case "TRUE":
												case "YES":
												case "T":
												case "Y":
													_minorReleaseEnabled = true;
													break;
												default:
													_minorReleaseEnabled = false;
													break;
											}
											break;
										// The value is taken verbatim, with no trimming, and may
										// be longer than one character; it is used by Split and
										// concatenation in the minor-release methods.
										case "REV_SEPARATOR":
											_sepChar = strOptVal;
											break;
										case "REVISIONLISTA":
											// Entries are split on commas with no trimming and
											// empty entries kept, so "A,B,,C" gives four entries,
											// one of them "". The lists are replaced rather than
											// appended to.
											_preReleaseRevList = new List<string>(strOptVal.Split(new[] { "," }, System.StringSplitOptions.None));
											break;
										case "REVISIONLISTB":
											_majorReleaseRevList = new List<string>(strOptVal.Split(new[] { "," }, System.StringSplitOptions.None));
											break;
										case "REVISIONLISTC":
											_minorReleaseRevList = new List<string>(strOptVal.Split(new[] { "," }, System.StringSplitOptions.None));
											break;
									}
								}
							}
						}
					}
				}
				srReader.Close();
			}
		}
		else
		{
			SharedCode.Log.WriteError("Unable to find advanced rev file " + AdvRevFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
		}
		// FirstRev comes from the first enabled tier that has entries, checked in the order
		// pre-release, major, minor. For example, with phase A off and phase B on with "1,2,3",
		// FirstRev is "1". A minor-only result is the bare minor token, without a major part.
		if (PreReleaseEnabled && PreReleaseRevList.Count > 0)
		{
			_firstRev = PreReleaseRevList[0];
		}
		else if (MajorReleaseEnabled && MajorReleaseRevList.Count > 0)
		{
			_firstRev = MajorReleaseRevList[0];
		}
		else if (MinorReleaseEnabled && MinorReleaseRevList.Count > 0)
		{
			_firstRev = MinorReleaseRevList[0];
		}
		// Debug logging only; each list is joined with commas for one log line, and nothing here
		// changes state.
		if (SharedCode.Log.IsDebugEnabled())
		{
			StringBuilder sbPRList = new StringBuilder("");
			StringBuilder sbMajorRelList = new StringBuilder("");
			StringBuilder sbMinorRelList = new StringBuilder("");
			foreach (string strRev in PreReleaseRevList)
			{
				if (sbPRList.ToString() == "")
				{
					sbPRList.Append(strRev);
				}
				else
				{
					sbPRList.Append("," + strRev);
				}
			}
			foreach (string strRev in MajorReleaseRevList)
			{
				if (sbMajorRelList.ToString() == "")
				{
					sbMajorRelList.Append(strRev);
				}
				else
				{
					sbMajorRelList.Append("," + strRev);
				}
			}
			foreach (string strRev in MinorReleaseRevList)
			{
				if (sbMinorRelList.ToString() == "")
				{
					sbMinorRelList.Append(strRev);
				}
				else
				{
					sbMinorRelList.Append("," + strRev);
				}
			}

			SharedCode.Log.WriteDebug("PreRelease Enabled: " + PreReleaseEnabled.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			SharedCode.Log.WriteDebug("Major Release Enabled: " + MajorReleaseEnabled.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			SharedCode.Log.WriteDebug("Minor Release Enabled: " + MinorReleaseEnabled.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			SharedCode.Log.WriteDebug("Separator Character: " + SeparatorCharacter, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			SharedCode.Log.WriteDebug("PreReleaseRevs: " + sbPRList.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			SharedCode.Log.WriteDebug("Major Release Revs: " + sbMajorRelList.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			SharedCode.Log.WriteDebug("Minor Release Revs: " + sbMinorRelList.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			SharedCode.Log.WriteDebug("Very First Rev: " + FirstRev, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
	}

	public bool IsPreRelease(string rev)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev);
		bool result = false;
		// Case-insensitive exact match against the pre-release list; always false when the
		// advanced scheme or phase A is off.
		if (AdvRevSchemeEnabled == true && PreReleaseEnabled == true)
		{
			foreach (string strRev in PreReleaseRevList)
			{
				if (strRev.ToUpper() == rev.ToUpper())
				{
					result = true;
					break;
				}
			}
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev + "|" + result.ToString());
		return result;
	}

	public bool IsMajorRelease(string rev)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev);
		bool result = false;
		if (AdvRevSchemeEnabled == true && MajorReleaseEnabled == true)
		{
			foreach (string strRev in MajorReleaseRevList)
			{
				if (strRev.ToUpper() == rev.ToUpper())
				{
					result = true;
					break;
				}
			}
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev + "|" + result.ToString());
		return result;
	}

	public bool IsMinorRelease(string rev)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev);
		bool result = false;
		if (AdvRevSchemeEnabled == true && MinorReleaseEnabled == true)
		{ 
			// The revision must split into exactly two parts on the separator. With separator ".",
			// major "1,2" and minor "A,B", "2.B" gives ["2","B"] and is valid, while "2.B.1" has
			// three parts and is rejected.
			List<string> RevPart = new List<string>(rev.Split(new[] { SeparatorCharacter }, System.StringSplitOptions.None));
			if (RevPart.Count == 2)
			{
				string strMajorRev = RevPart[0];
				string strMinorRev = RevPart[1];
				// The major part is checked through IsMajorRelease, which also requires phase B
				// enabled, so no minor revision validates while phase B is off.
				if (IsMajorRelease(strMajorRev))
				{
					foreach (string strRev in MinorReleaseRevList)
					{
						if (strRev.ToUpper() == strMinorRev.ToUpper())
						{
							result = true;
							break;
						}
					}
				}
			}
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev + "|" + result.ToString());
		return result;
	}

	public bool IsValidRelease(string rev)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev);
		bool result = false;
		// In advanced mode a revision is valid if it belongs to any enabled tier. In simple mode,
		// a one-entry list means the entry is a pattern seed, several entries mean an explicit
		// list, and an empty list leaves the result false.
		if (AdvRevSchemeEnabled == true)
		{
			if (IsMajorRelease(rev) || IsPreRelease(rev) || IsMinorRelease(rev))
			{
				result = true;
			}
		}
		else
		{
			if (SimpleRevList.Count == 1)
			{
				// Seeds outside the listed cases leave the result false. FirstRev is uppercased,
				// so a seed "a" behaves like "A".
				switch (FirstRev.ToUpper())
				{
					case "00":
					case "01":
					case "000":
					case "001":
					case "0":
					case "1":
						// Numeric seeds accept any non-negative integer at least as long as the
						// seed. With seed "00", "07" and "123" are valid but "7" is not.
						if (int.TryParse(rev, out int intCheck) && intCheck >= 0 && rev.Length >= FirstRev.Length)
						{
							result = true;
						}
						break;
					case "A":
						// Starts true and fails on the first character that is not a letter A–Z in
						// either case. "AB" passes and "A1" fails; an empty revision leaves the
						// loop unrun and returns true.
						result = true;
						for (int intPos = 0; intPos < rev.Length; intPos++)
						{
							switch (rev.Substring(intPos, 1).ToUpper())
							{
								case "A":
								case "B":
								case "C":
								case "D":
								case "E":
								case "F":
								case "G":
								case "H":
								case "I":
								case "J":
								case "K":
								case "L":
								case "M":
								case "N":
								case "O":
								case "P":
								case "Q":
								case "R":
								case "S":
								case "T":
								case "U":
								case "V":
								case "W":
								case "X":
								case "Y":
								case "Z":
									result = true;
									break;
								default:
									result = false;
									break;
							}
							if (result == false) { break; }
						}
						break;
				}
			}
			else if (SimpleRevList.Count > 1)
			{
				// With several entries, the revision must equal one of them, ignoring case.
				foreach(string strRev in SimpleRevList)
				{
					if(strRev.ToUpper() == rev.ToUpper())
					{
						result = true;
						break;
					}
				}
			}
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev + "|" + result.ToString());
		return result;
	}

	public string GetNextPreRelease(string rev)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev);
		string result = "";
		// Returns an empty string when the scheme, phase A, or the revision's membership check
		// fails; otherwise the next value is chosen by GetNextValueInList over the pre-release
		// list.
		if (AdvRevSchemeEnabled == true && PreReleaseEnabled == true)
		{
			if (IsPreRelease(rev))
			{
				result = SharedCode.General_Library.GetNextValueInList(rev, PreReleaseRevList);				
			}
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev + "|" + result);
		return result;
	}

	public string GetNextMajorRelease(string rev)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev);
		string result = "";
		// Check order matters: a token present in both the pre-release and major lists takes the
		// pre-release branch. With pre-release "X1,X2", major "1,2,3" and separator ".", "X2"
		// gives "1", "2" asks GetNextValueInList for the entry after "2", and "2.A" recurses on
		// "2".
		if (AdvRevSchemeEnabled == true && MajorReleaseEnabled == true)
		{
			if (IsPreRelease(rev))
			{
				if (MajorReleaseRevList.Count > 0)
				{
					result = MajorReleaseRevList[0];
				}
			}
			else if (IsMajorRelease(rev))
			{
				result = SharedCode.General_Library.GetNextValueInList(rev, MajorReleaseRevList);
			}
			else if (IsMinorRelease(rev))
			{
				// RevPart has exactly two entries here, since IsMinorRelease returned true only
				// for a two-part split.
				List<string> RevPart = new List<string>(rev.Split(new[] { SeparatorCharacter }, System.StringSplitOptions.None));
				string strMajorRev = RevPart[0];
				result = GetNextMajorRelease(strMajorRev);
			}
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev + "|" + result);
		return result;
	}

	public string GetNextMinorRelease(string rev)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev);
		string result = "";
		// From a major revision this appends the first minor token: with minor list "A,B", "2"
		// becomes "2.A". From a minor revision it keeps the major part and asks GetNextValueInList
		// for the token after the minor part, so "2.A" becomes "2." plus that token.
		if (AdvRevSchemeEnabled == true && MinorReleaseEnabled == true)
		{
			if (IsMajorRelease(rev))
			{
				if (MinorReleaseRevList.Count > 0)
				{
					string strNextMinor = MinorReleaseRevList[0];
					result = rev + SeparatorCharacter + strNextMinor;
				}
			}
			else if (IsMinorRelease(rev))
			{
				List<string> RevPart = new List<string>(rev.Split(new[] { SeparatorCharacter }, System.StringSplitOptions.None));
				string strMajorRev = RevPart[0];
				string strMinorRev = RevPart[1];
				string strNextMinor = SharedCode.General_Library.GetNextValueInList(strMinorRev, MinorReleaseRevList);
				result = strMajorRev + SeparatorCharacter + strNextMinor;
			}
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev + "|" + result);
		return result;
	}

	public string GetNextSimpleRelease(string rev)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev);
		string result = "";
		// AdvRevSchemeEnabled is never null once read, so this branch runs exactly when the simple
		// scheme is active; in advanced mode the result is always empty.
		if (AdvRevSchemeEnabled == false)
		{
			if (SimpleRevList.Count == 1)
			{
				// Seed mode first requires IsValidRelease, so a numeric revision shorter than the
				// seed, or a letter revision with a non-letter, returns empty.
				if (IsValidRelease(rev))
				{
					switch (FirstRev.ToUpper())
					{
						case "00":
						case "01":
						case "000":
						case "001":
						case "0":
						case "1":
							// The increment is padded with zeros up to the seed's length, not the
							// input's. With seed "00", "09" gives "10"; with seed "001", "009"
							// gives "010". With seed "00", "007" is valid and gives "08".
							if (int.TryParse(rev, out int intCheck) && intCheck >= 0)
							{
								int intNext = intCheck + 1;
								string strNext = intNext.ToString();
								while (strNext.Length < FirstRev.Length)
								{
									strNext = "0" + strNext;
								}
								result = strNext;
							}
							break;
						case "A":
							// Lookup table: Z rolls over to AA and AZ to BA. Any other value,
							// including BA itself, matches no case and returns an empty string
							// even though IsValidRelease accepted it.
							switch (rev.ToUpper())
							{
								case "A":
									result = "B";
									break;
								case "B":
									result = "C";
									break;
								case "C":
									result = "D";
									break;
								case "D":
									result = "E";
									break;
								case "E":
									result = "F";
									break;
								case "F":
									result = "G";
									break;
								case "G":
									result = "H";
									break;
								case "H":
									result = "I";
									break;
								case "I":
									result = "J";
									break;
								case "J":
									result = "K";
									break;
								case "K":
									result = "L";
									break;
								case "L":
									result = "M";
									break;
								case "M":
									result = "N";
									break;
								case "N":
									result = "O";
									break;
								case "O":
									result = "P";
									break;
								case "P":
									result = "Q";
									break;
								case "Q":
									result = "R";
									break;
								case "R":
									result = "S";
									break;
								case "S":
									result = "T";
									break;
								case "T":
									result = "U";
									break;
								case "U":
									result = "V";
									break;
								case "V":
									result = "W";
									break;
								case "W":
									result = "X";
									break;
								case "X":
									result = "Y";
									break;
								case "Y":
									result = "Z";
									break;
								case "Z":
									result = "AA";
									break;
								case "AA":
									result = "AB";
									break;
								case "AB":
									result = "AC";
									break;
								case "AC":
									result = "AD";
									break;
								case "AD":
									result = "AE";
									break;
								case "AE":
									result = "AF";
									break;
								case "AF":
									result = "AG";
									break;
								case "AG":
									result = "AH";
									break;
								case "AH":
									result = "AI";
									break;
								case "AI":
									result = "AJ";
									break;
								case "AJ":
									result = "AK";
									break;
								case "AK":
									result = "AL";
									break;
								case "AL":
									result = "AM";
									break;
								case "AM":
									result = "AN";
									break;
								case "AN":
									result = "AO";
									break;
								case "AO":
									result = "AP";
									break;
								case "AP":
									result = "AQ";
									break;
								case "AQ":
									result = "AR";
									break;
								case "AR":
									result = "AS";
									break;
								case "AS":
									result = "AT";
									break;
								case "AT":
									result = "AU";
									break;
								case "AU":
									result = "AV";
									break;
								case "AV":
									result = "AW";
									break;
								case "AW":
									result = "AX";
									break;
								case "AX":
									result = "AY";
									break;
								case "AY":
									result = "AZ";
									break;
								case "AZ":
									result = "BA";
									break;
							}
							break;
					}
				}
			}
			else if (SimpleRevList.Count > 1)
			{
				// With an explicit list, the next entry comes from GetNextValueInList without a
				// prior IsValidRelease check; with an empty list neither branch runs and the
				// result is empty.
				result = SharedCode.General_Library.GetNextValueInList(rev, SimpleRevList);
			}
		}
		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rev + "|" + result);
		return result;
	}
}
