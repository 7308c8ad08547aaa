/*
 * Builds app request and user models from parsed Facebook Graph dictionaries. Each FromData reads
 * only the keys that are present and leaves the other properties at their defaults.
 * FBUser.FromData and ParseFriends call each other, so every friend entry becomes a full FBUser
 * with its own (usually empty) Friends list. SearchFriends filters a user's friends by name and
 * ranks small result sets by edit distance to the search text.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class FBRequest
{
    public string Id { get; set; }
    public FBUser From { get; set; }
    public string Message { get; set; }
    public string Data { get; set; }

    /// <summary>
    /// Any missing key leaves its property null. A value of the wrong type also ends up null
    /// because of the as casts.
    /// </summary>
    public static FBRequest FromData(Dictionary<string, object> data)
    {
        var result = new FBRequest();
        if(data.ContainsKey("id"))
        {
            result.Id = data["id"] as string;
        }
        if(data.ContainsKey("from"))
        {
            result.From = FBUser.FromData(data["from"] as Dictionary<string, object>);
        }
        if(data.ContainsKey("message"))
        {
            result.Message = data["message"] as string;
        }
        if(data.ContainsKey("data"))
        {
            result.Data = data["data"] as string;
        }
        return result;
    }
}

public class FBUser
{
    public string Id { get; set; }
    public string FirstName { get; set; }
    public string Name { get; set; }
    public string ImageUrl { get; set; }
    public string Gender { get; set; }
    public string AgeRange { get; set; }
    public string Email { get; set; }
    public List<FBUser> Friends { get; set; }
    public int MutualFriends { get; set; }
    /// <summary>
    /// An empty or null search returns the Friends list itself, not a copy. Otherwise the filter is
    /// a case-insensitive substring match on Name.
    /// </summary>
    public List<FBUser> SearchFriends(string search)
    {
        if(string.IsNullOrEmpty(search))
        {
            return Friends;
        }
        var friends = Friends.FindAll(f => f.Name.ToLower().Contains(search.ToLower()));
        // Ranking runs only for 2 to 49 matches: names closer in edit distance to the search text
        // come first. A result of 50 or more matches keeps its original order.
        if(friends.Count>1 && friends.Count<50)
            friends.Sort((FBUser s1, FBUser s2)=>{
            return Util.CalcLevenshteinDistance(s1.Name, search)-Util.CalcLevenshteinDistance(s2.Name, search);
        });
        return friends;

    }
    /// <summary>
    /// Friends from "friends" and "invitable_friends" are merged into one Friends list, which is
    /// never null after this call.
    /// </summary>
    public static FBUser FromData(IDictionary<string, object> data)
    {
        var result = new FBUser();
        if (data.ContainsKey("name"))
        {
            result.Name = data["name"] as string;
        }
        
        if (data.ContainsKey("first_name"))
        {
            result.FirstName = data["first_name"] as string;
        }
        
        if (data.ContainsKey("id"))
        {
            result.Id = data["id"] as string;
        }
        
        if (data.ContainsKey("gender"))
        {
            result.Gender = data["gender"] as string;
        }

        if (data.ContainsKey("age_range"))
        {
            result.AgeRange = data["age_range"] as string;
        }

        if (data.ContainsKey("email"))
        {
            result.Email = data["email"] as string;
        }

        // Stays 0 unless the nested context, mutual_friends, summary and total_count entries are
        // all present as dictionaries.
        result.MutualFriends = 0;
        if(data.ContainsKey("context"))
        {
            var context = data["context"] as Dictionary<string, object>;
            if(context != null && context.ContainsKey("mutual_friends"))
            {
                var mutualFriends = context["mutual_friends"] as Dictionary<string, object>;
                if(mutualFriends != null && mutualFriends.ContainsKey("summary"))
                {
                    var summary = mutualFriends["summary"] as Dictionary<string, object>;
                    if(summary != null && summary.ContainsKey("total_count"))
                    {
                        result.MutualFriends = Convert.ToInt32(summary["total_count"]);
                    }
                }
            }

        }

        // When present, "picture" must hold a dictionary, because it is cast directly; the URL is
        // read from its "data" entry.
        if (data.ContainsKey("picture"))
        {
            var pictureData = ((Dictionary<string, object>)data["picture"])["data"] as Dictionary<string, object>;
            if(pictureData != null && pictureData.ContainsKey("url"))
                result.ImageUrl = pictureData["url"] as string;
        }
        
        result.Friends = new List<FBUser>();
        if (data.ContainsKey("friends"))
        {
            result.Friends.AddRange(ParseFriends(data["friends"] as Dictionary<string, object>));
        }

        if (data.ContainsKey("invitable_friends"))
        {
            result.Friends.AddRange(ParseFriends(data["invitable_friends"] as Dictionary<string, object>));
        }
        
        return result;
    }
    
    /// <summary>
    /// A null object or one without "data" gives an empty list. Each entry is cast directly, and
    /// only non-null entries are parsed.
    /// </summary>
    public static List<FBUser> ParseFriends(Dictionary<string, object> friendDataObject)
    {
        var friends = new List<FBUser>();
        if(friendDataObject == null)
        {
            return friends;
        }

        if (!friendDataObject.ContainsKey("data"))
        {
            return friends;
        }
        
        var entries = friendDataObject["data"] as List<object>;
        for (int i = 0; i < entries.Count; i++)
        {
            var entry = (Dictionary<string, object>)entries[i];
            if (entry != null)
            {
                friends.Add(FromData(entry));
            }
        }
        
        return friends;
    }   
}
