/*
 * Saves the user to local files, rotating through three data files by SaveCycle. It adds two
 * fallbacks: a backup copy refreshed roughly every hundred saves, and a tiny comma-separated file
 * of credits and Exp written on each save that gets that far. LoadUser tries the data files twice,
 * then the backup, then a blank user. Each of these paths goes through MiniLoad, which may raise
 * credits and Exp from the tiny file. The counters are per instance and only pace backup attempts
 * and analytics reports.
 */
using System;
using System.Collections.Generic;
using Serialization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Engine;

public class LocalFilePersistence : IPersistence
{
	/// <summary>
	/// Indexed by user.SaveCycle, which SaveUser keeps in 0..2, so this list must keep exactly
	/// three entries while that modulo stays 3.
	/// </summary>
	public static List<string> DATA_FILES = new List<string> { "User4.dat", "User5.dat", "User6.dat" };
    public static string BACKUP_DATA_FILE = "Backup.dat";
    public static string MINI_DATA_FILE = "Mini.dat";

    /// <summary>
    /// Counts saves since the last backup reset. It returns to 0 after a backup works, or
    /// regardless once it passes 150.
    /// </summary>
    int saveCount = 0;
    /// <summary>
    /// These two cap the fail and success analytics events at three each per instance.
    /// </summary>
    int saveFailReports = 0;
    int saveSuccessReports = 0;
    int failCommits = 0;

	public void SaveUser(User user, System.Action onComplete)
	{
        if (user == null)
        {
            if (onComplete != null)
                onComplete();
            return;
        }

        user.PrepForSave();

        bool saved = false;
        try
        {
            UnitySerializer.SerializeToFile(user, GetSaveFile(user));

            saveCount++;
            // Advances only after the write returned without throwing. Cycle 2 goes to (2+1)%3 =
            // 0, so the next save targets User4.dat.
            user.SaveCycle = (user.SaveCycle + 1) % 3;

            // From save 101 on, every save tries a backup. While backups keep failing, the count
            // still resets at save 151, giving at most 50 attempts per round.
            if (saveCount > 100)
            {
                bool backupSuccess = BackupSave(user);
                if (backupSuccess)
                    saveCount = 0; //Only update the blob once we know the backup save has worked
                else if (saveCount > 150)
                    saveCount = 0; //but don't try too often if something has gone wrong
            }

            // If this throws, saved stays false and the failure path reports, even though the main
            // file was written.
            MiniSave(user);
            saved = true;
        }
        catch (System.Exception e)
        {
            if (saveFailReports < 3)
            {
                saveFailReports++;
                Debug.LogError("SaveUser internal exception: " + e.ToString());                

                // Serializes the whole user again only to measure the JSON length for the event.
                var userFailProperties = new Dictionary<string, object>() {
                    { "userObjectSize", JsonConvert.SerializeObject(user).Length}
                };

                StatsManager.Instance.LogEvent("Blob_Save_Failed", userFailProperties, false, 0, true);
            }
        }

        if (saved && saveSuccessReports < 3)
        {
            saveSuccessReports++;
            var properties = new Dictionary<string, object>() {
                { "userObjectSize", JsonConvert.SerializeObject(user).Length}
            };
            StatsManager.Instance.LogEvent("Blob_Save_Succeeded", properties, false, 0, true);
        }

        // Runs synchronously whether or not the save worked, so callers get no success flag.
        if (onComplete != null)
            onComplete();
	}

	public void LoadUser(System.Action<User> onComplete)
	{
        User user = null;
		try
		{
            UnitySerializer.Verbose = true;            
            user = UnitySerializer.DeserializeFromFiles<User>(DATA_FILES);

            MiniLoad(user);

            // onComplete sits inside the try, so an exception it throws is treated as a load
            // failure and the next stage calls it again.
            onComplete(user);
            return;
		}
		catch (System.Exception e)
		{            
			Debug.LogError("LoadUser internal exception: " + e.ToString());
            StatsManager.Instance.QuickEvent("Blob_Load_Failed", true);
		}
		
      
        try
        {
            user = UnitySerializer.DeserializeFromFiles<User>(DATA_FILES);

            MiniLoad(user);

            onComplete(user);
            return;
        }
        catch (System.Exception e)
        {
            Debug.LogError("LoadUser retry internal exception: " + e.ToString());
            StatsManager.Instance.QuickEvent("Blob_Load_Retry_Failed", true);            
        }    



        try
        {
            user = UnitySerializer.DeserializeFromFile<User>(BACKUP_DATA_FILE);
            // A null backup result falls through to the blank-user stage without logging an event.
            if (user != null)
            {
                StatsManager.Instance.QuickEvent("Blob_Load_Backup_Success", true);
                
                MiniLoad(user);

                onComplete(user);
                return;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("LoadUser backup exception: " + e.ToString());
            StatsManager.Instance.QuickEvent("Blob_Load_Backup_Failed", true);
        }


        try
        {
            // Last resort: a fresh User, which MiniLoad may lift. Everything else starts at its
            // default values.
            user = new Engine.User();
            MiniLoad(user);
            onComplete(user);
            return;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Miniload backup exception: " + e.ToString());
            StatsManager.Instance.QuickEvent("Blob_Load_Backup_Failed", true);
        }


        // Reached only when every stage threw, including the blank-user stage.
        throw new System.Exception("User Load Failed");
	}

    /// <summary>
    /// A null user uses the first file. Otherwise SaveCycle picks the index, and a value outside
    /// 0..2 throws.
    /// </summary>
    private string GetSaveFile(User user)
    {
        if (user != null)
        {
            return DATA_FILES[user.SaveCycle];
        }
        else
        {
            return DATA_FILES[0];
        }
    }

    private void MiniSave(User user)
    {
        if(user != null)
        {
            //Basic data only encoded with string and commas to hopefully never have serious issues

            string save = user.Credits.ToString() + "," + user.Exp.ToString();
            // Written as credits, one comma, then Exp, e.g. "1500,320". MiniLoad expects exactly
            // two fields.
            File.WriteAllText(Application.persistentDataPath + "/" + MINI_DATA_FILE, save);
        }
    }

    private bool BackupSave(User user)
    {
        //save a second save to the backup if it all goes fine
        //Also contains a self-check such that if it doesn't deserialize something odd likely happened and
        //the backup doesn't save over top the working backup save

        string failType = string.Empty;
        try
        {
            // the file SaveUser just wrote: the save cycle has already moved on past it
            string userSave = DATA_FILES[(user.SaveCycle + DATA_FILES.Count - 1) % DATA_FILES.Count];
            User testUserDeserial = UnitySerializer.DeserializeFromFile<User>(userSave);
            // A null read-back forces a stats upload and records NullData. An exception records
            // Exception without uploading.
            if(testUserDeserial != null)
            {
                UnitySerializer.CopySerializedFile(userSave, BACKUP_DATA_FILE);
                return true;
            }
            else
            {
                failType = "NullData";
                StatsManager.Instance.ForceUpload();
            }
        }
        catch (Exception)
        {
            failType = "Exception";
        }

        //Track any data relating to this save fail

        failCommits++;
        // count is this instance's running total of failed backups and is never reset.
        var properties = new Dictionary<string, object>() {
                { "count", failCommits.ToString()},
                { "failType", failType}
            };
        StatsManager.Instance.LogEvent("Blob_Backup_Save_Failed", properties, false, 0, true);

        return false;
    }

    private void MiniLoad(User user)
    {
        try
        {

            // Only raises values, and only when the mini Exp is higher, the user is below the top
            // level, the Exp gain is smaller than the gap to the next level, and the credit gain
            // is strictly between 0 and 1,000,000.
            if (user != null && File.Exists(Application.persistentDataPath + "/" + MINI_DATA_FILE))
            {
                string load = File.ReadAllText(Application.persistentDataPath + "/" + MINI_DATA_FILE);

                string[] sections = load.Split(',');
                if (sections.Length == 2)
                {
                    // Both fields are parsed as whole numbers. A decimal value throws and, like
                    // any error here, is silently ignored.
                    double credits = (double)System.Convert.ToInt64(sections[0]);
                    double exp = (double)System.Convert.ToInt64(sections[1]);

                    if (exp > user.Exp)
                    {
                        //if spend hasn't been logged, is part of higher level, and is within the level up requirement
                        if (user.Level.LevelNum < GameConfig.Instance.HighestLevel().LevelNum)
                        {
                            // Example: level 4 needs 1000 Exp and level 5 needs 1600, so the gap
                            // is 600. A saved Exp of 1200 against a mini Exp of 1500 gains 300,
                            // which is under 600, so it qualifies.
                            Level useLvl = GameConfig.Instance.Levels.Find(l => (l.LevelNum == (user.Level.LevelNum + 1)));

                            double levelReq = useLvl.RequiredExp - user.Level.RequiredExp;
                            double expDelta = exp - user.Exp;
                            if (expDelta < levelReq)
                            {
                                double creditDelta = credits - user.Credits;
                                if (creditDelta < 1000000 && creditDelta > 0)//don't allow odd delta to get added, would be an error for value to remove
                                {
                                    //we have spent but not saved, grant level
                                    user.Credits = credits;
                                    user.Exp = exp;

                                    var properties = new Dictionary<string, object>() {
                                    { "CreditDelta", creditDelta.ToString()}
                                };
                                    StatsManager.Instance.LogEvent("LoadFromMiniData", properties, false, 0, false);
                                }
                            }

                        }
                    }
                }
            }
        }
        catch (System.Exception)
        {

        }
    }
}
