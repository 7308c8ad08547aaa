/*
 * Stores and restores the User, reporting completion through callbacks.
 */
using System;
using Engine;

public interface IPersistence
{
	void SaveUser(User user, Action onComplete = null);
	void LoadUser(Action<User> onComplete);
}
