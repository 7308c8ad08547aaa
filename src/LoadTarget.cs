/*
 * Carries load settings (machine, load type, high-roller flag, rarity) and keeps its object alive
 * across scene loads.
 */
using UnityEngine;

public class LoadTarget : MonoBehaviour
{
	public string MachineName;
	public string LoadType;
	public bool IsHighRoller;
	public int Rarity;

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		DontDestroyOnLoad(gameObject);
	}
}
