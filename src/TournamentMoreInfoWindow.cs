using UnityEngine;

/// <summary>
/// The panel explaining the tournaments; the tournament window slides it in and out.
/// </summary>
public class TournamentMoreInfoWindow : MonoBehaviour
{
	public bool Open { get; set; }
}
