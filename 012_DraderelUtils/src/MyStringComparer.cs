/*
 * Scores how closely the first string follows the second by walking it character by character
 * against a cursor into the second. A character equal to the one under the cursor scores 1;
 * otherwise a partial score comes from the nearest occurrence of that character or from the
 * current mismatch run, drops to 0 below MaxAway, and the cursor jumps to that occurrence. The
 * result is the mean over the first string's length, with per-character scores kept in LastMatrix;
 * any exception yields 0.
 */
using System;
namespace Draderel.Utils
{
	public class MyStringComparer
	{
		private bool _ignoreCase = true;

		/// <summary>
		/// Determinds how close stings are
		///  
		/// </summary>
		private float _maxAway = 0.9f;

		/// <summary>
		/// This function will remove all double whitespaces
		/// before comparing the 2 strings
		/// </summary>
		private bool _removeDoubleWhitespaces = true;

		public MyStringComparer()
		{
		}

		/// <summary>
		/// Reorders the pair by length before scoring, LongerVarFirst picking which becomes first;
		/// this matters because the walk and the mean both use the first string.
		/// </summary>
		private bool _sortVars = false;
		private bool _LongerVarFirst = false;
		/// <summary>
		/// When false, a match no longer resets countAway, so later mismatches keep using the
		/// run-based score.
		/// </summary>
		private bool _putBack = true;

		/// <summary>
		/// Replaced by each IsEqual call that gets past preprocessing, so one instance should not
		/// score on several threads at once.
		/// </summary>
		public float[] LastMatrix
		{
			get { return _lastmatrix; }
		}

		public bool RemoveDoubleWhitespaces
		{
			get { return _removeDoubleWhitespaces; }
			set { _removeDoubleWhitespaces = value; }
		}

		public bool PutBack
		{
			get { return _putBack; }
			set { _putBack = value; }
		}

		public bool SortVars
		{
			get { return _sortVars; }
			set { _sortVars = value; }
		}

		public bool LongerVarFirst
		{
			get { return _LongerVarFirst; }
			set { _LongerVarFirst = value; }
		}


		public float MaxAway
		{
			get
			{
				return _maxAway;
			}
			set
			{
				_maxAway = value;
			}
		}

		public bool IgnoreCase
		{
			get
			{
				return _ignoreCase;
			}
			set
			{
				_ignoreCase = value;
			}
		}



		float[] _lastmatrix;

		public float IsEqual(string first, string second)
		{
			try
			{
				if (_removeDoubleWhitespaces)
				{
					// One Replace pass does not remove every run: four spaces become two, three
					// become two.
					first = first.Replace("  ", " ");
					second = second.Replace("  ", " ");
				}

				if (_sortVars)
				{
					if (_LongerVarFirst)
					{
						if (first.Length < second.Length)
						{
							string tmpstr = first;

							first = second;

							second = tmpstr;
						}
					}
					else
					{

						if (first.Length > second.Length)
						{
							string tmpstr = second;

							second = first;

							first = tmpstr;
						}
					}

				}

				if (_ignoreCase)
				{
					first = first.ToUpper();

					second = second.ToUpper();
				}

				//determind the max length for matrix:
				_lastmatrix = new float[first.Length];

				int mIndexIncremental = 0;

				float totalScore = 0;

				// Length of the current run of mismatches; once above 0 it replaces the distance
				// in the partial score.
				int countAway = 0;

				for (int x = 0; x < _lastmatrix.Length; x++)
				{
					// With a non-empty first string, an empty or null second throws here and the
					// catch returns 0.
					if (first[x] == second[mIndexIncremental])
					{
						_lastmatrix[x] = 1;

						if (_putBack)
						{
							countAway = 0;
						}
					}


					else
					{
						int indexLastOfBefore = 0;
						// LastIndexOf(c, start) searches backward from start; with the cursor at 0
						// no earlier occurrence is sought.
						if (mIndexIncremental == 0)
						{
							indexLastOfBefore = -1;
						}
						else if (x >= second.Length)
						{

							indexLastOfBefore = second.LastIndexOf(first[x], second.Length - 1);
						}
						else
						{
							indexLastOfBefore = second.LastIndexOf(first[x], x);
						}




						int indexLastIndex = 0;

						if (mIndexIncremental == second.Length)
						{
							indexLastIndex = -1;
						}
						else if (x >= second.Length)
						{
							if (first[x] == second[second.Length - 1])
							{
								indexLastIndex = second.Length - 1;
							}
							else
							{
								indexLastIndex = -1;
							}
						}
						else
						{

							indexLastIndex = second.IndexOf(first[x], x);
						}




						// Sqrt of the square is the absolute distance between x and the
						// occurrence.
						int durIndex = (int)Math.Sqrt(Math.Pow(x - indexLastIndex, 2));

						int durLastOf = (int)Math.Sqrt(Math.Pow(x - indexLastOfBefore, 2));

						//no constience no go on
						if (indexLastIndex == -1 && indexLastOfBefore == -1)
						{
							_lastmatrix[x] = 0;

						}
						else if (indexLastIndex == -1)
						{
							//durLastOf so we take that as new min distance
							float oldscore = 1 - ((float)durLastOf / second.Length);

							if (countAway > 0)
							{
								oldscore = 1 - ((float)countAway / first.Length);
							}
							// With second of length 10, an occurrence 1 away and no run yet, 1 -
							// 1/10 = 0.9 is kept at the default MaxAway; 2 away gives 0.8, set to
							// 0.
							if (oldscore < _maxAway)
							{
								oldscore = 0;
							}
							_lastmatrix[x] = oldscore;

							//take it as new start
							mIndexIncremental = indexLastOfBefore;


						}
						else if (indexLastOfBefore == -1)
						{
							//durIndex so that is new nearest path
							float oldscore = 1 - ((float)durIndex / second.Length);

							if (countAway > 0)
							{
								oldscore = 1 - ((float)countAway / first.Length);
							}

							if (oldscore < _maxAway)
							{
								oldscore = 0;
							}
							_lastmatrix[x] = oldscore;

							//take it as new start
							mIndexIncremental = indexLastIndex;
						}

						else if (durIndex == durLastOf)
						{
							//durLastIndex so that is new nearest path
							float oldscore = 1 - ((float)durLastOf / second.Length);


							if (countAway > 0)
							{
								oldscore = 1 - ((float)countAway / first.Length);
							}

							if (oldscore < _maxAway)
							{
								oldscore = 0;
							}
							_lastmatrix[x] = oldscore;

							// Equal distances pick the earlier occurrence.
							mIndexIncremental = indexLastOfBefore;
						}
						else if (durLastOf > durIndex)
						{
							float oldscore = 1 - ((float)durIndex / second.Length);


							if (countAway > 0)
							{
								oldscore = 1 - ((float)countAway / first.Length);
							}

							if (oldscore < _maxAway)
							{
								oldscore = 0;
							}
							_lastmatrix[x] = oldscore;

							mIndexIncremental = indexLastIndex;
						}
						else if (durLastOf < durIndex)
						{
							float oldscore = 1 - ((float)durLastOf / second.Length);


							if (countAway > 0)
							{
								oldscore = 1 - ((float)countAway / first.Length);
							}

							if (oldscore < _maxAway)
							{
								oldscore = 0;
							}
							_lastmatrix[x] = oldscore;
							mIndexIncremental = indexLastOfBefore;
						}
						countAway++;
					}

					totalScore += _lastmatrix[x];

					// Keeps the cursor at most on second's last character.
					if (mIndexIncremental < second.Length - 1)
					{
						mIndexIncremental++;
					}
				}
				// "ABC" against "ABD": A and B score 1, C occurs nowhere and scores 0, so 2 / 3.
				totalScore = totalScore / first.Length;

				return totalScore;
			}
			catch
			{
				return 0;
			}

		}

	}
}
