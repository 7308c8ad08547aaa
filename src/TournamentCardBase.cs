/*
 * Shows a tournament player's name and profile picture on a card, with helpers that derived cards
 * use for text and scores. The picture is a placeholder at first; a Facebook picture is taken from
 * a static cache shared by all cards, or downloaded once and then given to every card showing that
 * player. A pending set keeps two cards from downloading the same id together.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// What the tournament cards share: the player's name and profile picture. Facebook pictures are
/// downloaded once per tournament and kept here by Facebook id.
/// </summary>
public class TournamentCardBase : MonoBehaviour
{
	public static Dictionary<string, Texture2D> ProfilePictures = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Facebook ids being downloaded now; a second card showing the same player keeps its
	/// placeholder and waits for the first download to reach it.
	/// </summary>
	private static HashSet<string> PendingProfilePictures = new HashSet<string>();

	public tk2dTextMesh NameText;
	public tk2dSprite ProfilePicture;

	public TournamentPlayer Player { get; private set; }

	/// <summary>
	/// Id this card is downloading, so OnDisable can release its pending entry.
	/// </summary>
	private string loadingPictureId;

	protected void ShowPlayer(TournamentPlayer player, bool isLocal)
	{
		Player = player;
		SetText(NameText, player == null || player.Name == null ? string.Empty : player.Name);
		ShowProfilePicture(player, isLocal);
	}

	protected static void SetText(tk2dTextMesh textMesh, string text)
	{
		if (textMesh == null)
		{
			return;
		}
		textMesh.text = text;
		textMesh.Commit();
	}

	protected static string FormatScore(double score)
	{
		// 1234567 shows as 1,234,567 where the group separator is a comma; the final 0 makes zero
		// show as 0, not empty.
		return string.Format("{0:#,###0}", score);
	}

	private void ShowProfilePicture(TournamentPlayer player, bool isLocal)
	{
		PersistedLogicManager manager = PersistedLogicManager.Instance;
		// The local player gets his own placeholder and others get the loading one.
		Texture2D placeholder = manager == null ? null : (isLocal ? manager.profilePicYou : manager.profilePicLoading);

		if (player == null || string.IsNullOrEmpty(player.FacebookId))
		{
			SetPicture(placeholder);
			return;
		}

		Texture2D picture;
		// A null cached entry counts as missing and is downloaded again.
		if (ProfilePictures.TryGetValue(player.FacebookId, out picture) && picture != null)
		{
			SetPicture(picture);
			return;
		}

		SetPicture(placeholder);
		// A coroutine cannot start on an inactive object, so an inactive card keeps the
		// placeholder until it is shown again.
		if (gameObject.activeInHierarchy && !PendingProfilePictures.Contains(player.FacebookId))
		{
			StartCoroutine(LoadProfilePicture(player.FacebookId));
		}
	}

	// a card put away stops its download: the picture may be asked for again
	private void OnDisable()
	{
		if (loadingPictureId != null)
		{
			PendingProfilePictures.Remove(loadingPictureId);
			loadingPictureId = null;
		}
	}

	private IEnumerator LoadProfilePicture(string facebookId)
	{
		PendingProfilePictures.Add(facebookId);
		loadingPictureId = facebookId;

		using (WWW www = new WWW(FacebookManager.GenerateFBImageURL(facebookId)))
		{
			yield return www;

			// Pending is cleared before the error check, so a failed picture can be asked for
			// again.
			PendingProfilePictures.Remove(facebookId);
			loadingPictureId = null;
			if (!string.IsNullOrEmpty(www.error))
			{
				yield break;
			}

			Texture2D picture = www.texture;
			ProfilePictures[facebookId] = picture;
			// every card showing that player, also those that found the download already asked for
			foreach (TournamentCardBase card in FindObjectsOfType<TournamentCardBase>())
			{
				if (card.Player != null && card.Player.FacebookId == facebookId)
				{
					card.SetPicture(picture);
				}
			}
		}
	}

	private void SetPicture(Texture2D picture)
	{
		if (ProfilePicture == null || picture == null)
		{
			return;
		}
		// Cards without a renderer and mesh filter keep their current look.
		if (ProfilePicture.GetComponent<Renderer>() == null || ProfilePicture.GetComponent<MeshFilter>() == null)
		{
			return;
		}
		ProfilePicture.SwitchToTexture(picture);
	}
}
