/*
 * Holds a first and last name with value equality and a helper that shortens the name to fit a
 * display width.
 */
using System;
using UnityEngine;

namespace dr
{
	public class PlayerName
	{
		private string m_firstName = string.Empty;
		private string m_lastName = string.Empty;
		
		public PlayerName(string firstName, string lastName)
		{
			m_firstName = firstName;
			m_lastName = lastName;
		}
		
		public string firstName { get { return m_firstName; } }
		public string lastName { get { return m_lastName; } }
		public string fullName { get { return m_firstName + " " + m_lastName; } }

		public bool empty { get { return m_firstName.Length == 0 && m_lastName.Length == 0; } }

		/// <summary>
		/// Uses "First L." when the first name plus three characters fits, otherwise the first name
		/// alone, trimmed; e.g. Anna Smith with max 10 gives "Anna S.", with max 6 gives "Anna".
		/// </summary>
		public string GetName(int maxLength)
		{
			if (maxLength <= 0)
				return string.Empty;

			if (m_lastName.Length == 0 || (m_firstName.Length + 3) > maxLength)
				return TrimName(m_firstName, maxLength);

			return m_firstName + " " + m_lastName[0] + ".";
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			
			PlayerName other = obj as PlayerName;

			// The cast makes the custom == operator handle the null test.
			if (other == (PlayerName)null)
				return false;

			return this == other;
		}

		/// <summary>
		/// Sum of the two lengths; equal names always have equal lengths, so this agrees with
		/// Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return m_firstName.Length + m_lastName.Length;
		}
		
		// Private
		
		private string TrimName(string name, int maxLength)
		{
			// Keeps maxLength - 1 characters plus a dot, e.g. Alexander with 6 gives "Alexa.";
			// limits under 2 return the name untouched.
			if (maxLength < 2 || name.Length <= maxLength)
				return name;

			return name.Substring(0, maxLength - 1) + ".";
		}

		// Operators

		public static bool operator ==(PlayerName p1, PlayerName p2)
		{
			if (System.Object.ReferenceEquals(p1, null) || System.Object.ReferenceEquals(p2, null))
				return System.Object.ReferenceEquals(p1, null) && System.Object.ReferenceEquals(p2, null);

			return p1.m_firstName == p2.m_firstName && p1.m_lastName == p2.m_lastName;
		}

		public static bool operator !=(PlayerName p1, PlayerName p2)
		{
			if (System.Object.ReferenceEquals(p1, null) || System.Object.ReferenceEquals(p2, null))
				return (System.Object.ReferenceEquals(p1, null) == false || System.Object.ReferenceEquals(p2, null) == false);

			return p1.m_firstName != p2.m_firstName || p1.m_lastName != p2.m_lastName;
		}
	} // class PlayerName
} // namespace dr
