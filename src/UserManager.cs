/*
 * Holds the single app-wide player session. It loads the User through the first IPersistence at
 * startup, writes it back through every registered IPersistence on Save, and exposes helpers that
 * read and change that User. Initialize is a coroutine that must finish before the rest is used,
 * since nearly every method dereferences User; it waits for Facebook SDK init, then for the load
 * callback, then builds achievements. Experiment variants live in ExperimentOverrides and feed
 * both GetExperiment callers and the cross-promotion checks. Promotion clicks and first views are
 * stored as User resources and dates keyed by promotion ID, while Facebook Graph callbacks grant
 * rewards and refresh friends asynchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Facebook.Unity;
using Parse;
using UnityEngine;

public class UserManager
{
	/// <summary>
	/// Shared across the process. Index 0 is the only entry LoadUser reads from, while Save writes
	/// to every entry in array order. Entries are added by replacing the whole array.
	/// </summary>
	public static IPersistence[] Persistence;
	private static UserManager instance = null;
	/// <summary>
	/// Work queued from SDK callbacks to run later, one item per CheckAndRunDelayedActions call.
	/// The queue is locked on itself when items are added and removed.
	/// </summary>
	private readonly Queue<Action> DelayedActions = new Queue<Action> ();
	public bool LoadFailed = false;
	/// <summary>
	/// CheckLike only queries the Graph API when this is true and the player is logged in.
	/// </summary>
	public bool FacebookReady =false;

	public bool CrossPromosLoaded = false;
	public List<CrossPromotion> CrossPromos = new List<CrossPromotion>();

	public bool HasSeenCrossPromoDialog = false;
	
	/// <summary>
	/// Private so that only Instance creates it. It copies the platform's persistence list and
	/// throws InvalidOperationException when that list is null or empty, because Initialize and
	/// Save index or iterate it without further checks.
	/// </summary>
	private UserManager ()
	{
		Achievements = new List<Achievement> ();
		Persistence = PlatformConstants.Persistence;

		if (Persistence == null || Persistence.Length == 0) {
			throw new InvalidOperationException ("UserManager.Persistence not set to a valid IPersistence implementation. Try LocalFilePersistence.");
		} 
	}

	/// <summary>
	/// Each wait yields one frame until a callback flips its flag. The Facebook step runs only when
	/// an app ID is configured. A null loaded user gets replaced by a fresh one, and EnsureSetup
	/// then runs with the device ID in either case. IncentiveManager is initialised last, after any
	/// new-user setup, so it receives the final User.
	/// </summary>
	public IEnumerator Initialize() {
		if (!String.IsNullOrEmpty (PlatformConstants.FACEBOOK_APP_ID)) {
			bool waitingForFBAuth = true;
			FB.Init (PlatformConstants.FACEBOOK_APP_ID, true, true, true, true, true, null, null, () =>
			{
				// Initialized
				waitingForFBAuth = false;
				// OnFBInitialized is a one-shot hook: it is cleared after firing, so a later init
				// does not repeat it.
				if (OnFBInitialized != null) {
					OnFBInitialized();
					OnFBInitialized = null;
				}

				// ActivateApp is queued rather than called here, so it runs later when
				// CheckAndRunDelayedActions is polled.
				AddDelayedAction(()=>{
					Debug.Log ("Post init action happened");
					FB.ActivateApp();
				});

			});

			Debug.Log ("Waiting for FB app");
			while (waitingForFBAuth) {
				yield return null;
			}
			Debug.Log ("Finishing waiting for FB");
		}

		bool gotUser = false;
		// Only the first persistence is read; the others only receive saves.
		Persistence[0].LoadUser (user =>
		{
			this.User = user;
			gotUser = true;
		});
		
		Debug.Log ("Trying to fetch user");
		while(!gotUser){
			yield return null;
		}
		Debug.Log("Done fetching user");

		if (this.User == null) {
			//create new user
			NewUser ();
		}

		this.User.EnsureSetup (SystemInfo.deviceUniqueIdentifier);

		InitAchievements ();

		//New version, we need to clear the cache
		if (this.User.CurrentVersion == null || this.User.CurrentVersion != PlatformConstants.GAME_VERSION)
		{
			// CurrentVersion is null only for a user that never stored one, so UpdatedThisSession
			// marks an upgrade rather than a first launch. The cache is cleared in both cases.
			if (User.CurrentVersion != null)
			{
				this.UpdatedThisSession = true;
			}
			Debug.Log ("CLEARING CACHE FOR NEW VERSION");
			User.CurrentVersion = PlatformConstants.GAME_VERSION;
			Caching.CleanCache ();
		}

		IncentiveManager.Instance.Init (this.User);
	}


	/// <summary>
	/// Coroutine that proceeds only with an initialised SDK and a user flagged as a Facebook user.
	/// It logs in with read permissions if needed and stops when that login does not take. It then
	/// loads two remote copies. The first is not awaited: its callback raises local Exp when the
	/// remote value is higher, registers that store and saves. The second is awaited and is
	/// appended to Persistence only when it returned a user.
	/// </summary>
	public IEnumerator TryFacebookPersistenceSync(){

		if (!FB.IsInitialized)
		{
			yield break;
		}


		if (User == null || !User.IsFBUser)
		{
			Debug.Log ("User is not a facebook user. Aborting FB Sync");
			yield break;
		}

		//connect to facebook
		if (!FB.IsLoggedIn) {
			
			bool loggingIn = true;
			FB.LogInWithReadPermissions ( new List<string>(){"user_friends", "email"}, result=>{
				
				loggingIn = false;
				
			});
			
			while(loggingIn)
			{
				yield return null;
			}
			
			if (!FB.IsLoggedIn) {
				yield break;
			}
		}
		
		BelveTecPersistence belveTec = new BelveTecPersistence ();
		belveTec.LoadUser (u => {
			// Only experience is merged, and only upward. Remote 500 against local 300 sets Exp to
			// 500 and re-checks level-up, while remote 200 leaves 300.
			if (u != null && u.Exp > User.Exp) {
				User.Exp = u.Exp;
				User.CheckLevelUp (true);
			}
			AddPersistence (belveTec);
			Save ();
		});

		FBParseSyncPersistence parse = new FBParseSyncPersistence ();
		bool loadingUser = true;
		User parseUser = null;
		parse.LoadUser (u => {
			loadingUser = false;
			parseUser = u;
		});
		
		while(loadingUser)
		{
			yield return null;
		}
		
		if (parseUser == null) {
			yield break;
		}
		
		// Rebuilds the array with the new store last, so Save writes to it after the existing
		// ones.
		var waysToSave = Persistence.ToList ();
		waysToSave.Add (parse);
		Persistence = waysToSave.ToArray ();

	}

	public void AddDelayedAction(Action action)
	{
		lock (DelayedActions)
		{
			DelayedActions.Enqueue(action);
		}
	}

	/// <summary>
	/// Runs at most one queued action per call, so callers poll it repeatedly to drain the queue.
	/// The action runs while the lock is held.
	/// </summary>
	public void CheckAndRunDelayedActions()
	{
		if (DelayedActions != null && DelayedActions.Count > 0) {
			lock (DelayedActions) {
				Action a = DelayedActions.Dequeue ();
				a.Invoke();
			}
		}
	}


	/// <summary>
	/// Starts the search with no lower bound on priority. Any exception from filtering or selection
	/// becomes a logged error and a null result.
	/// </summary>
	public CrossPromotion GetCrossPromotion(string Placement)
	{
		try
		{
			CrossPromotion promo = GetCrossPromotionInternal(Placement, int.MinValue);
			return promo;
		}
		catch(Exception e)
		{
			Debug.LogError(e.Message);
			return null;
		}
	}

	/// <summary>
	/// Picks one promotion for a placement. A promotion qualifies when its placement matches, its
	/// stored click count is under ClickLimit, and it was never viewed or was first viewed less
	/// than TimeLimit minutes ago. Its filters and experiment requirements must also pass, and its
	/// GameCode must differ from this app's prefix. Lower Priority numbers win; minPriority
	/// collects the lowest priority at or above atLeastPriority among qualifying entries.
	/// </summary>
	private CrossPromotion GetCrossPromotionInternal(string Placement, int atLeastPriority)
	{
		int minPriority = int.MaxValue;
		List<CrossPromotion> validPromos = 
			CrossPromos.FindAll(
				p => 
				{
					// View window example: with TimeLimit 60, a first view 30 minutes ago keeps
					// the promotion eligible, while one 90 minutes ago drops it out.
					bool valid = 
						( p.Placement == Placement)
						&& User.GetResource("PromoClick_" + p.ID).Count < p.ClickLimit
						&& (User.GetDate("PromoView_" + p.ID) == null || 
							User.GetDate("PromoView_" + p.ID) != null && (DateTime.UtcNow - User.GetDate("PromoView_" + p.ID) < TimeSpan.FromMinutes(p.TimeLimit)))
						&& CheckFilters(p)
						&& CheckExperiments(p)
						&& CheckGameCode(p)
						;
					
					
					if (valid && p.Priority < minPriority && p.Priority >= atLeastPriority)
					{
						minPriority = p.Priority;
					}
					
					return valid;
				}
				
				);
		if (validPromos.Count == 0) {
			return null;
		}

		// A single qualifier is returned without a priority check. If it is the ignore
		// placeholder, the result is null.
		if (validPromos.Count == 1) {
			return validPromos[0].ID == PROMOTION_IGNORE_ID? null : validPromos[0];
		}

		
		// promoName concatenates the IDs of the best-priority entries, so the roll below is fixed
		// per user and per set of competitors. totalWeight sums their weights.
		string promoName = string.Empty;
		float totalWeight = 0;

		List<CrossPromotion> bestPriorityOnly =
			validPromos.FindAll(p => {
				if (p.Priority != minPriority) return false;
				promoName += p.ID;
				totalWeight += p.Weight;
				return true;
			});

		// An ignore placeholder alone in the best tier hands the choice to the next tier by
		// recursing with minPriority + 1.
		if (bestPriorityOnly.Count == 1) {
			return bestPriorityOnly[0].ID == PROMOTION_IGNORE_ID ? GetCrossPromotionInternal(Placement, minPriority + 1) : bestPriorityOnly[0];
		}
		
		// A roll from CalculateVariant with 100 buckets, keyed on this user and this exact set of
		// IDs, so the same user gets the same pick while the set is unchanged.
		int variant = CalculateVariant(promoName, 100, string.Empty);
		
		// Descending sort promotions by weight to get best chance at showing first
		bestPriorityOnly.Sort((CrossPromotion a, CrossPromotion b) => a.Weight.CompareTo(b.Weight));
		bestPriorityOnly.Reverse();
		
		CrossPromotion result = null;
		float offset = 0;
		// Walks cumulative weight as a percentage. Weights 3 and 1 give 75 then 100, so a roll of
		// 0 to 75 takes the first and 76 to 99 the second. If no entry at or above atLeastPriority
		// qualified, the list is empty and the result stays null.
		foreach(CrossPromotion promo in bestPriorityOnly) {
		    offset += promo.Weight;
		    if (offset / totalWeight * 100.0f >= variant) {
		        result = promo;
		        break;
		    }
		}
		
		// Landing on the ignore placeholder means this tier shows nothing, so the next priority
		// tier is tried.
		if (result != null && result.ID == PROMOTION_IGNORE_ID) {
			return GetCrossPromotionInternal(Placement, minPriority + 1);
		}

		return result;
	}

	/// <summary>
	/// Filters starting with '!' exclude the promotion on any match. The rest are positive, and
	/// when any exist at least one must match. For example, {"!payer", X} fails for a payer, and
	/// for a non-payer passes only if X equals the app prefix or type.
	/// </summary>
	private bool CheckFilters(CrossPromotion promo)
	{
		if (promo.Filters.Count == 0) {
			return true;
		}

		bool hasExclusion = false;
		bool hasPositive = false;
		bool matchedPositive = false;

		foreach (string f in promo.Filters) {
			if (f.Substring(0, 1) == "!") {
				hasExclusion = hasExclusion || ParseFilter(f.Substring(1));
			} 
			else {
				hasPositive = true;
				matchedPositive = matchedPositive || ParseFilter(f);
			}
		}

		return !hasExclusion && (!hasPositive || matchedPositive);
	}

	/// <summary>
	/// A filter term matches the app prefix, the app type, or the literal payer for a paying user.
	/// </summary>
	private bool ParseFilter(string filter) {
		return filter ==  PlatformConstants.APP_PREFIX
				|| filter == PlatformConstants.APP_TYPE
				|| (filter == "payer" && User.Stats.PayerStatus);
	}

	/// <summary>
	/// Each entry of the form name_number requires that experiment's current variant to equal the
	/// number. GetExperiment gives 0 for unknown names, so Bonus_0 passes when Bonus is unset.
	/// Entries with no underscore or a non-numeric second part are skipped.
	/// </summary>
	private bool CheckExperiments(CrossPromotion promo)
	{
		foreach (string e in promo.Experiments) {
			string[] parts = e.Split (new char[] { '_' });
			int id;
			if (parts.Length > 1 && parts[0] is string && int.TryParse (parts [1], out id)) {
				if (GetExperiment (parts [0]) != id) {
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Excludes promotions whose game code is this same app's prefix.
	/// </summary>
	private bool CheckGameCode(CrossPromotion promo)
	{
		return promo.GameCode != PlatformConstants.APP_PREFIX;
	}

	/// <summary>
	/// Clicks on the ignore placeholder are not recorded. Once this promotion reaches its
	/// ClickLimit, every non-placeholder sibling that shares its placement and priority and still
	/// passes filters and experiments is set to its own limit. The whole tier therefore stops
	/// qualifying together, and the user is saved afterwards.
	/// </summary>
	public void RegisterCrossPromoClick(CrossPromotion promo)
	{
		if (promo.ID == PROMOTION_IGNORE_ID) {
			return;
		}

		User.GetResource ("PromoClick_" + promo.ID).Count++;

		if (User.GetResource ("PromoClick_" + promo.ID).Count >= promo.ClickLimit) {
			List<CrossPromotion> siblings = CrossPromos.FindAll (p => p.Placement == promo.Placement && p.Priority == promo.Priority && CheckFilters(p) && CheckExperiments(p));
			foreach (CrossPromotion p in siblings) {

				if (p.ID == PROMOTION_IGNORE_ID) {
					continue;
				}

				User.GetResource ("PromoClick_" + p.ID).Count = p.ClickLimit;
			}
		}

		Save ();
	}

	/// <summary>
	/// Records the first-view time once per promotion and stamps the same time on same-tier
	/// siblings, so they share one TimeLimit window. A repeat view returns early and leaves all
	/// dates as they were.
	/// </summary>
	public void RegisterCrossPromoFirstView(CrossPromotion promo)
	{
		if (promo.ID == PROMOTION_IGNORE_ID) {
			return;
		}

		if (User.GetDate ("PromoView_" + promo.ID) != null) {
			return;
		}
		
		User.SetDate("PromoView_" + promo.ID, DateTime.UtcNow);
		
		List<CrossPromotion> siblings = CrossPromos.FindAll (p => p.Placement == promo.Placement && p.Priority == promo.Priority && CheckFilters(p) && CheckExperiments(p));
		foreach (CrossPromotion p in siblings) {
			
			if (p.ID == PROMOTION_IGNORE_ID) {
				continue;
			}
			
			User.SetDate("PromoView_" + p.ID, DateTime.UtcNow);
		}
	}

	/// <summary>
	/// Set by SetExperimentOverrides from the tier config; CalculateVariant takes the tier path
	/// only when this is non-null.
	/// </summary>
	public List<string> UserTier { get; set; }

	/// <summary>
	/// Picks a bucket for variants buckets from the user ID. Names containing PayerSplitBucket,
	/// once UserTier is known, use the user's position in a tier ID list shuffled by a hash of the
	/// name. Consecutive positions rotate through buckets, so position 7 with 3 variants gives
	/// bucket 1. Otherwise the hash of user ID, name and optional salt seeds System.Random, so the
	/// same inputs give the same bucket as long as string hashing is stable.
	/// </summary>
	public int CalculateVariant(string experimentName, int variants, string salt = "")
	{
		
		if (experimentName.Contains ("PayerSplitBucket") && UserTier != null) {
			int hash = Animator.StringToHash (string.IsNullOrEmpty (salt) ? experimentName : (experimentName + salt));
			
			if (hash < 0) hash = -hash;
			
			ExperimentTiersConfig tiersConfig = PlatformConstants.GetConfig<ExperimentTiersConfig> ();
			
			List<string> guids = tiersConfig.ShuffledIds(UserTier, hash);
			
			int bucket = guids.IndexOf (User.UserID) % variants;

			return bucket;
		}
		

		int combinedValue = string.IsNullOrEmpty (salt) ? (User.UserID + experimentName).GetHashCode () : (User.UserID + experimentName + salt).GetHashCode ();
		if (combinedValue < 0) combinedValue = -combinedValue;  //random range does not like negative

		System.Random r = new System.Random(combinedValue);
		return r.Next (variants);
	}

	/// <summary>
	/// UserTier must be resolved before the loop because Split entries are bucketed through
	/// CalculateVariant, which reads it. A Split entry is replaced by a NotSplit copy holding the
	/// computed bucket, with Value used as the bucket count, so Value 4 becomes one of 0 to 3.
	/// Other entries are stored as given, and a later entry with the same name overwrites an
	/// earlier one.
	/// </summary>
	public void SetExperimentOverrides (List<Experiment> overrides) {

		ExperimentTiersConfig tiersConfig = PlatformConstants.GetConfig<ExperimentTiersConfig> ();
		if (tiersConfig != null) {
			UserTier = tiersConfig.FindUserTier (User.UserID);
		}


		foreach (Experiment exp in overrides) {
			if (exp.Type == "Split") {
				Experiment splitExp = new Experiment() {Name=exp.Name, Type = "NotSplit", Value = CalculateVariant(exp.Name, exp.Value, exp.Salt)};
				ExperimentOverrides [exp.Name] = splitExp;
			} else {
				ExperimentOverrides [exp.Name] = exp;
			}
		}
	}

	/// <summary>
	/// Forces a variant: an existing entry is changed in place and marked NotSplit, otherwise a new
	/// NotSplit entry is stored.
	/// </summary>
	public void SetExperimentOverride(string key, int variant) {
		Experiment exp;
		ExperimentOverrides.TryGetValue(key, out exp);
		if (exp == null) {
			ExperimentOverrides[key] = new Experiment(){Name=key, Type="NotSplit", Value=variant};
		}
		else {
			exp.Value = variant;
			exp.Type = "NotSplit";
		}
	}

	/// <summary>
	/// 0 stands for both the default variant and an unknown key; HasExperiment tells the two apart.
	/// </summary>
	public int GetExperiment(string key) {
		if (ExperimentOverrides == null || !ExperimentOverrides.ContainsKey (key))
		{
			return 0;
		}
		Experiment exp = ExperimentOverrides [key];
		return exp.Value;
	}

	public bool HasExperiment(string key) {
		return ExperimentOverrides != null && ExperimentOverrides.ContainsKey(key);
	}

	/// <summary>
	/// Debug text made of a user ID hash line, then the resolved values, then the stored override
	/// values, then a header line.
	/// </summary>
	public string BuildExperimentText()
	{
		List<string> keys = ExperimentOverrides.Keys.ToList();
	
		string overrideText = "---Overrides---";
		string idText = "---ID Variant---";
		string experimentText = "---Final---";

		foreach (string key in keys) {
			Experiment exp = ExperimentOverrides[key];
			overrideText += "\r\n" + exp.Name + " : " + exp.Value;
		}
		
		foreach (string key in keys) {	
			experimentText += "\r\n" + key + " : " + GetExperiment(key);
		}
		
		return User.UserID.GetHashCode () + "\r\n" + experimentText + "\r\n" + overrideText + "\r\n" + idText;
	}

	public List<string> GetAllExperimentNames()
	{
		return ExperimentOverrides.Keys.ToList();
	}

	#region Singleton

	/// <summary>
	/// Created on first access. A failed construction throws here and leaves instance null, so the
	/// next access tries again.
	/// </summary>
	public static UserManager Instance {
		get {
			return instance ?? (instance = new UserManager ());
		}
	}

	#endregion Singleton

	#region Events and Event Raisers

	public event Action<bool> QuestsUpdated;
	public event Action<Achievement> QuestComplete;
	public event Action QuestCompleteReminder;
	public event Action OnFBFriendsUpdated;
	public event Action<Achievement> QuestProgress;
	public event Action<string> OnRewardLink;
    
	#endregion Events and Event Raisers

	#region Properties

	public bool HasSeenLevelupSale { get; set; }

	#endregion Properties

	public double SetBet(double bet) {
		User.BetAmount = bet;
		return User.BetAmount;
	}

	/// <summary>
	/// Does nothing before a user exists; otherwise every registered persistence saves the same
	/// User object in array order.
	/// </summary>
	public void Save (bool instant = true)
	{
		if (this.User == null) {
			return;
		}

		foreach (IPersistence p in Persistence) {
			p.SaveUser (this.User);
		}
	}
	
	/// <summary>
	/// Starting credits come from PlatformConstants and may then be replaced by a random
	/// StartingCreditConfig entry. With three amounts, Range(0, 4) gives 0 to 3: 0 keeps the
	/// default and 2 picks CreditAmount[1]. Install incentives are built here, not in Initialize.
	/// </summary>
	public void NewUser ()
	{
		Debug.Log ("NEW USER");

		this.User = new User (){
			Credits=PlatformConstants.StartingCredits
		};

		//first time setup
		StartingCreditConfig creditsConfig = PlatformConstants.GetConfig<StartingCreditConfig> ();
		if (creditsConfig != null && creditsConfig.CreditAmount != null) {
			int credits = UnityEngine.Random.Range (0, creditsConfig.CreditAmount.Count + 1);
			if (credits > 0) {
				this.User.Credits = creditsConfig.CreditAmount [credits - 1];
			}
		}
		
		this.User.EnsureSetup(SystemInfo.deviceUniqueIdentifier);
		this.User.SetupNewUser(true);

		
		IncentiveManager.Instance.Init (this.User);
		IncentiveManager.Instance.BuildInstallIncentives ();
	}

	/// <summary>
	/// Places the user just short of a threshold: for levelNum 5, HighestGrantedLevel becomes 4 and
	/// Exp becomes Levels[4].RequiredExp minus 1. levelNum must be at least 1 to index the list.
	/// </summary>
	public void SetLevelToBefore(int levelNum)
	{
		User.HighestGrantedLevel = levelNum-1;
		User.Exp = GameConfig.Instance.Levels[levelNum-1].RequiredExp - 1;
	}

	public void ResetBonuses()
	{
		User.GetResource("FreeSpin").Count = 0;
		User.GetResource("Bonus").Count = 0;
	}

	/// <summary>
	/// Builds a diagnostic string of purchase, device, account and non-zero resource fields
	/// separated by ----, skipping WinPoints, and returns it as Base64 of its UTF-8 bytes. The
	/// Parse object ID is added only when a Parse config exists and a Parse user is signed in.
	/// </summary>
	public string GenerateDataHash(PurchaseFailedPayload paymentData)
	{
		string data = string.Empty;
		
		if (paymentData != null) {
			data += "Payment Package:" + paymentData.PackageName + "----";
			data += "Payment Time:" + paymentData.PurchaseTime + "----";
			data += "Payment Timezone:" + paymentData.TimeZone + "----";
		}
		
		data += "Level:" + User.Level.LevelNum + "----";
		data += "GameVersion:" + PlatformConstants.GAME_VERSION + "----";
		data += "OS:" + SystemInfo.operatingSystem + "----";
		data += "DeviceModel:" + SystemInfo.deviceModel + "----";
		data += "DeviceName:" + SystemInfo.deviceName + "----";
		data += "DeviceType:" + SystemInfo.deviceType + "----";
		data += "DeviceID:" + SystemInfo.deviceUniqueIdentifier + "----";
		ParseConfig parseConfig = PlatformConstants.GetConfig<ParseConfig> ();
		if (parseConfig != null && ParseUser.CurrentUser != null)
		{
			data += "ParseID:" + ParseUser.CurrentUser.ObjectId + "----";
		}
		data += "Mem:" + SystemInfo.graphicsMemorySize + "/" + SystemInfo.systemMemorySize + "/" + SystemInfo.maxTextureSize + "----";
		data += "PayerStatus:" + User.Stats.PayerStatus + "----";
		data += "TotalPurchased:" + User.Stats.SumPurchases + "----";
		
		foreach (KeyValuePair<string,Engine.Resource> r in User.Resources)
		{
			if (r.Value.Name != "WinPoints" && r.Value.Count != 0)
			{
				data += r.Value.Name + ":" + r.Value.Count + "----";
			}
		}
		
		byte[] toEncodeAsBytes	= System.Text.Encoding.UTF8.GetBytes (data);
		string returnValue		= System.Convert.ToBase64String (toEncodeAsBytes);
	
		return returnValue;
	}

	/// <summary>
	/// Opens the mail client with a prefilled request. Subject and body are already
	/// percent-encoded, with %0D%0A as a line break. Paying users get an extra marker line.
	/// </summary>
	public void InvokeMatchingEmail()
	{
		string emailSubject = "subject=VIP%20Matching%20-%20" + User.UserID;
		string emailBody = "&body=[Please%20attach%20a%20screenshot%20of%20the%20game%20you%20would%20like%20us%20to%20match%20to%20this%20email.%0D%0A------------------%0D%0A";
		if (User.Stats.PayerStatus)
		{
			emailBody += "adbdb696ps++%20%0D%0A";
		}
		
		string url = "mailto:" + PlatformConstants.SUPPORT_EMAIL + "?" + emailSubject + emailBody + User.UserID + "%0D%0A" + GenerateDataHash(null) + "%0D%0A%0D%0A";
		Application.OpenURL (url);
	}

	/// <summary>
	/// Like the matching email, with the source in the subject and a purchase marker when purchase
	/// data is given. The VIP address is used when the user's VIP tier is 5 or higher, and the
	/// purchase data also goes into the encoded block.
	/// </summary>
	public void InvokeSupportEmail (string source, PurchaseFailedPayload purchaseData = null)
	{
		string emailSubject = "subject=In%20Game%20Support%20Request%20-%20" + source + "%20-%20" + User.UserID;
		string emailBody = "&body=[Please%20Describe%20what%20is%20happening%20here]%0D%0A%0D%0A%0D%0A%0D%0APlease%20leave%20the%20following%20information%20intact%20as%20it%20helps%20us%20diagnose%20your%20issue%0D%0A------------------%0D%0A";
		if (purchaseData != null)
		{
			emailBody += "%20Example_Studio_Purchase_Support_DO_NOT_DELETE%20%0D%0A";
		}

		if (User.Stats.PayerStatus)
		{
			emailBody += "adbdb696ps++%20%0D%0A";
		}

		string email = PlatformConstants.SUPPORT_EMAIL;
		if (User.CalculateVIPTier (PlatformConstants.GetConfig<VIPConfig> ().Tiers) >= 5)
		{
			email = PlatformConstants.SUPPORT_EMAIL_VIP;
		}

		string url = "mailto:" + email + "?" + emailSubject + emailBody + User.UserID + "%0D%0A" + GenerateDataHash(purchaseData) + "%0D%0A%0D%0A" ;
		Application.OpenURL (url);
	}

	/// <summary>
	/// Uploads the save file once per user: only for experiment variant 1, above level 1, and while
	/// no PublishBlob date exists.
	/// </summary>
	public void TryPublishBlob()
	{
		if (GetExperiment ("PublishBlob") != 1) {
			return;
		}
		
		if (User.Level.LevelNum <= 1) {
			return;
		}
		
		if (User.GetDate ("PublishBlob") != null) {
			return;
		}
		
		UnityRunner.Instance.StartCoroutine (PublishBlob ());
	}
	
	private IEnumerator PublishBlob() {
		
		string dataPath = Application.persistentDataPath;
		
		List<string> tempList = new List<string> ();
		tempList.AddRange (LocalFilePersistence.DATA_FILES);
		// Sorts newest first by last write time. Missing files sort as the default date, so they
		// fall to the end.
		tempList.Sort ((string s1, string s2) => {
			DateTime d1 = System.IO.File.Exists (dataPath + "/" + s1) ? System.IO.File.GetLastWriteTimeUtc (dataPath + "/" + s1) : default(DateTime);
			DateTime d2 = System.IO.File.Exists (dataPath + "/" + s2) ? System.IO.File.GetLastWriteTimeUtc (dataPath + "/" + s2) : default(DateTime);
			
			return d2.CompareTo (d1);
		});
		
		
		// The first existing file in that order is the most recently written one; with none
		// present the upload is skipped.
		string existingFile = tempList.FirstOrDefault (f => System.IO.File.Exists (dataPath + "/" + f));
		if (existingFile == null) {
			yield break;
		}
		
		byte[] saveFileData = System.IO.File.ReadAllBytes (dataPath + "/" + existingFile);
		
		// Users with purchases are stored under a p/ prefix.
		string userKey = string.Empty;
		if (User.Stats.SumPurchases > 0) {
			userKey += "p/";
		}
		
		userKey += User.UserID;
		
		WWWForm form = new WWWForm();
		form.AddField("key", userKey);
		form.AddBinaryData("file", saveFileData, userKey, "binary/octet-stream");
		WWW www = new WWW("https://save-uploads.example", form);

		yield return www;
		// The date is stored only on success, so a failed upload is retried on a later
		// TryPublishBlob call.
		if(string.IsNullOrEmpty(www.error)) {
			Debug.Log ("Posted user blob to server");
			User.SetDate ("PublishBlob", DateTime.Now);
		}
	}

	/// <summary>
	/// Reports through the callback whether the like reward applies and how much was granted now;
	/// an earlier grant answers true with 0. Otherwise a ready, logged-in session asks the Graph
	/// API whether the user likes the page. A non-empty data list grants the LikeReward gift, sets
	/// the LikeRewardGranted flag and reports the gift amount. An error or an empty answer reports
	/// false.
	/// </summary>
	public void CheckLike(Action<bool, double> resultCallback)
	{
		if (UserManager.Instance.User.GetResource("LikeRewardGranted").Count >= 1)
		{
			resultCallback(true, 0);
		}
		else if (FacebookReady && FB.IsLoggedIn)
		{
			FB.API("me/likes/" + FAN_PAGE_ID, HttpMethod.GET, (IGraphResult result)=>{
				
				if (string.IsNullOrEmpty(result.Error))
				{
					IDictionary<string,object> rDict = result.ResultDictionary;
					object dataData;
					if (rDict.TryGetValue("data", out dataData))
					{
						List<object> data = (List<object>)dataData;
						if (data.Count > 0)
						{
							//liked, award credits
							StatsManager.Instance.LogEvent("fbFanPageLiked", new Dictionary<string, object> {{"playerLevel", User.Level.LevelNum.ToString()}}, false, 0);
							User.UpdateResource(User.LastBundleConfig.GetGift("LikeReward"));
							User.UpdateResource(new Engine.Resource()
							                    {
								Name="LikeRewardGranted",
								Count=1
							});
							resultCallback(true, User.LastBundleConfig.GetGift("LikeReward").Count);
							return;
						}
					}
				}
				resultCallback(false, 0);
				
			});
		}
		else
		{
			resultCallback(false, 0);
		}
	}

	/// <summary>
	/// Grants the Facebook login gift once, guarded by the FBLoginRewardGranted resource, and
	/// returns its amount. It returns 0 when not logged in or already granted.
	/// </summary>
	public double GrantLoginReward()
	{
		if (FB.IsLoggedIn && User.GetResource("FBLoginRewardGranted").Count < 1)
		{
			User.UpdateResource(User.LastBundleConfig.GetGift("FBLoginReward"));
			User.UpdateResource(new Engine.Resource()
			                    {
				Name="FBLoginRewardGranted",
				Count=1
			});
			return User.LastBundleConfig.GetGift("FBLoginReward").Count;
		}
		return 0;
	}
	
	/// <summary>
	/// Skips a persistence already present by Contains, then rebuilds the array with it last.
	/// </summary>
	public void AddPersistence(IPersistence persistence)
	{
		if (Persistence.Contains(persistence) )
		{
			return;
		}
		var waysToSave = Persistence.ToList();
		waysToSave.Add(persistence);
		Persistence = waysToSave.ToArray();
	}
	
	#region Achievements

	public User User { get; set; }
	public List<Achievement> Achievements { get; set; }
	public bool UpdatedThisSession { get; set; }
	public string LastMachineSpunInSession { get; set; }
	
	/// <summary>
	/// Replaces any previous list with one built from the configured quest sets, then brings each
	/// achievement up to date with the current user.
	/// </summary>
	public void InitAchievements ()
	{
		Achievements = new List<Achievement> ();
		foreach (string set in GameConfig.Instance.QuestSets) {
			BuildAchievements (set);
		}
		UpdateAchievements ();
	}

	/// <summary>
	/// Raises the completion events once for each achievement whose current quest is already
	/// completed.
	/// </summary>
	public void CheckForCompleteQuests()
	{
		foreach (Achievement achieve in Achievements) {
			var q = achieve.CurrentQuest (User);
			if (q != null && q.IsCompleted (User)) {
				this.achieve_OnQuestComplete(achieve);
			}
		}
	}

	private void achieve_OnQuestProgress(Achievement achieve)
	{
		if (QuestProgress != null) {
			QuestProgress (achieve);
		}
	}

	private void achieve_OnQuestComplete (Achievement achieve)
	{
		if (QuestsUpdated != null) {
			QuestsUpdated (true);
		}

		if (QuestComplete != null) {
			QuestComplete (achieve);
		}
	}
	
	public void RaiseQuestCompleteReminder()
	{
		if (QuestCompleteReminder!=null)
		{
			QuestCompleteReminder();
		}
	}

	
	/// <summary>
	/// Each set has three sub-quests, looked up as set_1, set_2 and set_3. The handlers route the
	/// achievement's progress and completion to this class's events.
	/// </summary>
	public void BuildAchievements (string set)
	{
		Achievement achieve = new Achievement () { Set = set,
			SubQuests = new List<Quest> { Engine.GameConfig.Instance.GetQuest (set + "_1"),
				Engine.GameConfig.Instance.GetQuest (set + "_2"),
				Engine.GameConfig.Instance.GetQuest (set + "_3") }
				};
		achieve.OnQuestProgress += achieve_OnQuestProgress;
		achieve.OnQuestComplete += achieve_OnQuestComplete;
		Achievements.Add (achieve);
	}

	public void SortAchievements ()
	{
	}

	/// <summary>
	/// Zeroes both the collection and completion tokens of every sub-quest, which restarts
	/// progress; achievements are not re-evaluated here.
	/// </summary>
	public void ResetAchievements ()
	{ 
		foreach (Achievement achieve in Achievements) {
			foreach (Quest quest in achieve.SubQuests) {
				User.GetResource (quest.GetCollectionToken ()).Count = 0;
				User.GetResource (quest.GetCompletionToken ()).Count = 0;
			}
		}
	}

	/// <summary>
	/// No-op until a user is loaded; null list entries are skipped.
	/// </summary>
	public void UpdateAchievements ()
	{
		if (User == null) {
			return;
		}

		foreach (Achievement achieve in Achievements) 
		{
			if(achieve != null)
				achieve.Update (User);
		}
	}

	/// <summary>
	/// Raises QuestsUpdated once for subscribers: true at the first achievement with a completed
	/// current quest, false if none has one.
	/// </summary>
	public void CheckForCompletedAchievements ()
	{
		foreach (Achievement achieve in Achievements) {
			var q = achieve.CurrentQuest (User);
			if (q != null && q.IsCompleted (User)) {
				if (QuestsUpdated != null) {
					QuestsUpdated (true);
				}
				return;
			}
		}
		if (QuestsUpdated != null) {
			QuestsUpdated (false);
		}
	}
	#endregion
	/// <summary>
	/// With delta true the value is added to the resource, otherwise it overwrites it. Achievements
	/// are recomputed after either, so quest progress follows the change.
	/// </summary>
	public void SetQuestResource(string resource, double value=1, bool delta=true)
	{
		if (delta)
		{
			User.GetResource (resource).Count += value;
		}
		else
		{
			User.GetResource (resource).Count = value;
		}
		UpdateAchievements();
	}
	

	/// <summary>
	/// Keyed by experiment name; Value holds the resolved variant once Split entries are converted.
	/// </summary>
	public Dictionary<string, Experiment> ExperimentOverrides = new Dictionary<string, Experiment>();

	public static string FAN_PAGE_ID = "YOUR_FAN_PAGE_ID";
	/// <summary>
	/// Promotions with this ID are placeholders: they take part in weighting, but when picked they
	/// yield no promotion, and their clicks and views are not recorded.
	/// </summary>
	public static string PROMOTION_IGNORE_ID = "Ignore";
	/// <summary>
	/// NaN means no override, and GetExpMultiplier then starts from 1.
	/// </summary>
	public double ExpMultiplierOverride = double.NaN;

	/// <summary>
	/// One-shot callback run by Initialize when the SDK finishes init, then cleared.
	/// </summary>
	public Action OnFBInitialized;
	
	/// <summary>
	/// Only logs the IDs of pending app requests; it changes no state.
	/// </summary>
	public void CheckFBRequests()
	{
		if (FB.IsLoggedIn)
		{
			FB.API ("me/apprequests", HttpMethod.GET, (IGraphResult result)=>{
				
				if (string.IsNullOrEmpty(result.Error))
				{
					IDictionary<string,object> rDict = result.ResultDictionary;
					object dataData;
					if (rDict.TryGetValue("data", out dataData))
					{
						List<object> data = (List<object>)dataData;
						
						foreach (object o in data)
						{
							Debug.Log ("REQUEST: " + ((Dictionary<string,object>)o)["id"]);
						}
					}
				}		
			});
		}
	}
	
	/// <summary>
	/// Deletes the request through the Graph API and, only on success, grants the gift and calls
	/// callback. On failure or when logged out, callback is not called.
	/// </summary>
	public void RedeemRequest(string id, string giftId, Action callback)
	{
		if (FB.IsLoggedIn)
		{
			FB.API (id, HttpMethod.DELETE, (IGraphResult result)=>{
				
				if (string.IsNullOrEmpty(result.Error))
				{
					User.UpdateResource(User.LastBundleConfig.GetGift(giftId));
					callback();
				}		
			});
		}
	}
	
	/// <summary>
	/// Fetches friends with install status and names and upserts each one that has an id, then
	/// saves and raises OnFBFriendsUpdated. All of this happens only when the response has no error
	/// and contains data.
	/// </summary>
	public void UpdateFriends()
	{
		if (FB.IsLoggedIn)
		{
			FB.API ("me/friends?fields=installed,first_name,last_name,name,gender", HttpMethod.GET, (IGraphResult result)=>{
				
				if (string.IsNullOrEmpty(result.Error))
				{
					IDictionary<string,object> rDict = result.ResultDictionary;
					object dataData;
					if (rDict.TryGetValue("data", out dataData))
					{
						List<object> data = (List<object>)dataData;
						
						foreach (object o in data)
						{
							Dictionary<string,object> fDic = o as Dictionary<string, object>;
							
							string id = null;
							string name = null;
							string firstName = null;
							string lastName = null;
							string gender = null;
							bool installed = false;
							
							object tempObj;
							if (fDic.TryGetValue ("id", out tempObj))
							{
								id = (string)tempObj;
								
								if (fDic.TryGetValue ("name", out tempObj))
								{
									name = (string)tempObj;
								}
								if (fDic.TryGetValue ("first_name", out tempObj))
								{
									firstName = (string)tempObj;
								}
								if (fDic.TryGetValue ("last_name", out tempObj))
								{
									lastName = (string)tempObj;
								}
								if (fDic.TryGetValue ("gender", out tempObj))
								{
									gender = (string)tempObj;
								}
								if (fDic.TryGetValue("installed", out tempObj))
								{
									installed = (bool)tempObj;
								}
								
								UpdateFriend(id, installed, name, firstName, lastName, gender);
							}
						}
						
						
						Save ();
						if (OnFBFriendsUpdated!=null)
						{
							OnFBFriendsUpdated();
						}
					}
				}
			});
		}
	}
	
	/// <summary>
	/// Candidates are friends who have not installed and have collected neither bounty, and whose
	/// last invite is unset or earlier than now.
	/// </summary>
	public List<FBFriend> GetValidInviteFriends()
	{
		List<FBFriend> validFriends = new List<FBFriend> ();

		foreach (string id in User.FBFriends.Keys) {
			FBFriend f = User.FBFriends [id];
			if (f.CollectedInviteBounty == false && f.CollectedInstallBounty == false && f.Installed == false) {
				if (f.LastInvite == null || f.LastInvite.Value < DateTime.UtcNow - TimeSpan.FromDays (0)) {
					validFriends.Add(f);
				}
			}
		}

		return validFriends;
	}
	
	/// <summary>
	/// Creates the friend on first sight and overwrites the name fields every time; Installed is
	/// only ever switched on here. The install bounty needs a recorded invite, a bounty gift name
	/// and no bounty collected before, and its amount is also added to InviteBountyTotal.
	/// </summary>
	public void UpdateFriend(string id, bool installed, string name, string fname, string lname, string gender)
	{
		FBFriend f;
		if (User.FBFriends.ContainsKey (id)) {
			f = User.FBFriends [id];
		} else {
			f= new FBFriend{ID = id};
			User.FBFriends [id] = f;
		}
		
		f.Name = name;
		f.FirstName = fname;
		f.LastName = lname;
		f.Gender = gender;
		
		if (installed) {
			f.Installed = true;
			
			if (f.LastInvite != null && !string.IsNullOrEmpty(f.InstallBounty) && !f.CollectedInstallBounty && !f.CollectedInviteBounty) {
				User.UpdateResource(User.LastBundleConfig.GetGift(f.InstallBounty));
				
				User.GetResource("InviteBountyTotal").Count += User.LastBundleConfig.GetGift(f.InstallBounty).Count;
				f.CollectedInstallBounty = true;
			}
		}
	}	
	#region Modifiers
	/// <summary>
	/// Starts from the override or 1 and multiplies by the active bonus modifier when it lists All
	/// or the given machine. With no override and a 2x modifier for All, the result is 2.
	/// </summary>
	public double GetExpMultiplier (string currentMachine = "None")
	{
		double ret = 1;
		if (!double.IsNaN (ExpMultiplierOverride)) {
			ret = ExpMultiplierOverride;
		}
		BonusXPModifier bonusModifier = Modifier.GetActive<BonusXPModifier> ();
		if (bonusModifier != null) {
			if (bonusModifier.Machines.IndexOf ("All") != -1
				|| bonusModifier.Machines.IndexOf (currentMachine) != -1) {
				ret *= bonusModifier.XPMultiplier;
			}
		}
		return ret;
	}
	#endregion Modifiers
	/// <summary>
	/// Whole days since install, rounded down, as text; InstallDate must be set or Value throws.
	/// </summary>
	public string GetPlayerTenure()
	{
		return Math.Floor ((DateTime.UtcNow - User.Stats.InstallDate.Value).TotalDays).ToString ();
	}
	
	/// <summary>
	/// Numeric form of GetPlayerTenure, with the same rounding and precondition.
	/// </summary>
	public double GetPlayerTenureDays()
	{
		return Math.Floor ((DateTime.UtcNow - User.Stats.InstallDate.Value).TotalDays);
	}
				
	
	/// <summary>
	/// Restores experience to the required value of the highest granted level when the current
	/// level has fallen below it. A level missing from the config leaves Exp unchanged.
	/// </summary>
	public void CheckPlayerLevelFallback()
	{
		if (User.Level.LevelNum < User.HighestGrantedLevel)
		{
			Level level = GameConfig.Instance.Levels.Find(candidate => candidate.LevelNum == User.HighestGrantedLevel);
			if (level != null)
			{
				User.Exp = level.RequiredExp;
			}
		}
	}
	
	/// <summary>
	/// True when the gift was never claimed or when Util.DaysSinceDate reports at least one day
	/// since the last claim.
	/// </summary>
	public bool CanGetGiftFromRocket()
	{
		if (!User.SaleTimestamps.ContainsKey("GiftFromRocket") || Util.DaysSinceDate(User.SaleTimestamps["GiftFromRocket"]) >= 1)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Stamped in local time; CanGetGiftFromRocket measures from this value.
	/// </summary>
	public void ClaimedGiftFromRocket()
	{
		User.SaleTimestamps["GiftFromRocket"] = DateTime.Now;
	}
}
