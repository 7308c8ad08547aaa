/*
 * Migrate takes two version strings and a user and changes nothing.
 */
using Engine;

public class Migration
{
	public static void Migrate (string oldVersion, string newVersion, User user)
	{
	}
}
