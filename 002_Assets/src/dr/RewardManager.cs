using dri;

namespace dr
{
	//--------------------------------------------------------------------------------
	//RewardManager
	//the social rewards (follow on Twitter, invite friends, share a picture): the player
	//is sent to do the action (WaitAction), comes back (ActionDone) and gets the reward
	//once (Given: the account gets the social reward cash). Kept in the saved game.
	//--------------------------------------------------------------------------------
	public static class RewardManager
	{
		//None: never asked for (the screens turn WaitAction into ActionDone when they open)
		public enum RewardState
		{
			/// <summary>
			/// States are saved by number, so keep this order.
			/// </summary>
			None,
			WaitAction,
			ActionDone,
			Given,
		}

		public static RewardState followTwitterState
		{
			get { return GetState("followTwitter"); }
			set { SetState("followTwitter", value); }
		}

		public static RewardState inviteState
		{
			get { return GetState("invite"); }
			set { SetState("invite", value); }
		}

		public static RewardState shareState
		{
			get { return GetState("share"); }
			set { SetState("share", value); }
		}

		//================================================================================
		//Internal
		//================================================================================
		static PlayerPreferences.Prefs prefs { get { return App.prefs.GetPrefs("reward"); } }

		static RewardState GetState(string reward)
		{
			// A missing entry reads 0, which is None.
			return (RewardState)prefs.GetInt(reward);
		}

		static void SetState(string reward, RewardState state)
		{
			RewardState old = GetState(reward);
			if (old == state) return;
			// Given is final, so the cash is added once however often Given is set.
			if (old == RewardState.Given) return;

			prefs.SetInt((int)state, reward);
			// Giving the reward adds the cash and saves through the account. Every other change
			// saves the prefs directly.
			if (state == RewardState.Given && App.account != null)
			{
				App.account.AddMoney(new Money(GlobalParams.SOCIAL_REWARD_CASH, 0));
				App.account.Save();
			}
			else
			{
				App.prefs.Save();
			}
		}
	}
}
