/*
 * Holds one title's detection, optimization and IGT state, filled either directly or from a
 * dynamic record whose nested status objects are optional.
 */
using System.Collections.Generic;

namespace TELVIRIX.CommonLib.Models
{
	public class GameInfo
	{
		public int TitleId { get; set; }

		public string TitleName { get; set; }

		public bool Detected { get; set; }

		public string ExecutableLocation { get; set; }

		public bool Optimizable { get; set; }

		public bool Optimized { get; set; }

		public int? AppliedProfile { get; set; }

		public List<int> AvailableProfiles { get; set; }
		
		public int IGTAvailable { get; set; }
		
		public bool IGTEnabled { get; set; }

		public GameInfo()
		{ }

		/// <summary>
		/// Members of game are bound at runtime, so a missing one fails here; AvailableProfiles
		/// stays null on this path.
		/// </summary>
		internal GameInfo(dynamic game)
		{
			TitleId = game.TitleId;
			TitleName = game.TitleName;
			Detected = game.Detected;

			// Any status other than 0 gives false.
			Optimizable = game.TelvirixStatus == 0;
			IGTAvailable = game.IGTAvailable;
			IGTEnabled = game.IGTEnabled;

			// Skipping a null status leaves ExecutableLocation null instead of failing on the
			// nested access.
			if (game.TelvirixGameDetectionStatus != null)
				ExecutableLocation = game.TelvirixGameDetectionStatus.ExecutableLocation;

			if(game.TelvirixGameStatus != null)
			{
				// Only exactly 1 counts as optimized.
				Optimized = game.TelvirixGameStatus.GameOptimizationStatus == 1;
				AppliedProfile = game.TelvirixGameStatus.ProfileUsed;
			}
			else
			{
				Optimized = false;
			}
		}

		public GameInfo(int titleId, string titleName, bool detected, bool optimizable, bool optimized, List<int> availableProfiles, int igtAvailable, bool igtEnabled, int? appliedProfile = null)
		{
			TitleId = titleId;
			TitleName = titleName;
			Detected = detected;
			Optimizable = optimizable;
			Optimized = optimized;
			IGTAvailable = igtAvailable;
			IGTEnabled = igtEnabled;
			AppliedProfile = appliedProfile;
			AvailableProfiles = availableProfiles;
		}

		public override string ToString()
		{
			// TitleName "Arena" with TitleId 42 gives "Arena [42]".
			return $"{TitleName} [{TitleId}]";
		}
	}
}
