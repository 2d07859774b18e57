/*
 * Holds named, typed event values for the statistics code. Each EventProperty keeps one value of a
 * fixed type and can render it as text; EventPropertyCollection maps names to properties and to
 * nested collections, with a single name space shared by both.
 */
using System.Collections.Generic;

namespace dr.stat
{
	/// <summary>
	/// Only the field that matches valueType is set, and the others keep their defaults.
	/// </summary>
	public class EventProperty
	{
		public enum ValueType
		{
			None,
			String,
			Float,
			Int,
			Bool,
			Vector3,
		}
		
		private string		m_name;
		private string		m_stringValue	= string.Empty;
		private float		m_floatValue;
		private int			m_intValue;
		private bool		m_boolValue;
		private UnityEngine.Vector3 m_vector3 = UnityEngine.Vector3.zero;
		private ValueType	m_valueType;

		public EventProperty( string propertyName, string value )
		{
			m_name			= propertyName;
			m_stringValue	= value;
			m_valueType		= ValueType.String;
		}

		public EventProperty( string propertyName, float value )
		{
			m_name			= propertyName;
			m_floatValue	= value;
			m_valueType		= ValueType.Float;
		}

		public EventProperty( string propertyName, int value )
		{
			m_name			= propertyName;
			m_intValue		= value;
			m_valueType		= ValueType.Int;
		}

		public EventProperty( string propertyName, bool value )
		{
			m_name			= propertyName;
			m_boolValue		= value;
			m_valueType		= ValueType.Bool;
		}

		public EventProperty( string propertyName, UnityEngine.Vector3 value )
		{
			m_name			= propertyName;
			m_vector3		= value;
			m_valueType		= ValueType.Vector3;
		}

		public string name
		{
			get { return m_name; }
		}

		public ValueType valueType
		{
			get { return m_valueType; }
		}

		public string stringValue
		{
			get { return m_stringValue; }
		}

		public float floatValue
		{
			get { return m_floatValue; }
		}

		public int intValue
		{
			get { return m_intValue; }
		}

		public bool boolValue
		{
			get { return m_boolValue; }
		}

		public UnityEngine.Vector3 vector3Value
		{
			get { return m_vector3; }
		}

		/// <summary>
		/// Uses each type's default ToString, so floats follow the current culture and bools read
		/// True or False; None gives an empty string.
		/// </summary>
		public string GetValueAsString()
		{
			switch( m_valueType )
			{
			case ValueType.String:		return m_stringValue;
			case ValueType.Float:		return m_floatValue.ToString();
			case ValueType.Int:			return m_intValue.ToString();
			case ValueType.Bool:		return m_boolValue.ToString();
			case ValueType.Vector3:		return m_vector3.ToString();
			}
			
			return string.Empty;
		}
	}

	/// <summary>
	/// A name may appear only once across properties and subproperties together; a repeat is logged
	/// and ignored rather than overwritten.
	/// </summary>
	public class EventPropertyCollection
	{
		private Dictionary<string, EventProperty>				m_properties		= new Dictionary<string, EventProperty>();
		private Dictionary<string, EventPropertyCollection>		m_subproperties		= new Dictionary<string, EventPropertyCollection>();

		/// <summary>
		/// A null or empty string value skips the property entirely, while the other types always
		/// add one.
		/// </summary>
		public void AddProperty( string propertyName, string	value )					{ if( !string.IsNullOrEmpty( propertyName ) && !string.IsNullOrEmpty( value ) ) Add( new EventProperty( propertyName, value ) ); }
		public void AddProperty( string propertyName, int		value )					{ if( !string.IsNullOrEmpty( propertyName )) Add( new EventProperty( propertyName, value ) ); }
		public void AddProperty( string propertyName, float		value )					{ if( !string.IsNullOrEmpty( propertyName )) Add( new EventProperty( propertyName, value ) ); }
		public void AddProperty( string propertyName, bool		value )					{ if( !string.IsNullOrEmpty( propertyName )) Add( new EventProperty( propertyName, value ) ); }
		
		/// <summary>
		/// Stores the given collection by reference, so later changes to it show up here.
		/// </summary>
		public void AddSubproperties( string name, EventPropertyCollection sub )
		{
			if( !CheckName( name ) ) return;
			m_subproperties.Add( name, sub );
		}
		
		public Dictionary<string, EventProperty> properties
		{
			get { return m_properties; }
		}

		public Dictionary<string, EventPropertyCollection> subproperties
		{
			get { return m_subproperties; }
		}

		private void Add( EventProperty ep )
		{
			if( !CheckName( ep.name ) ) return;
			
			m_properties.Add( ep.name, ep );
		}
		
		/// <summary>
		/// Rejects a null or empty name silently, and a name already used in either dictionary with
		/// a logged error.
		/// </summary>
		private bool CheckName( string name )
		{
			if( string.IsNullOrEmpty( name ) ) return false;
			if( m_properties.ContainsKey( name ) )
			{
				DR_LOG.Error( "stat: properties " + name + " already exists" );
				return false;
			}
			if( m_subproperties.ContainsKey( name ) )
			{
				DR_LOG.Error( "stat: subproperties " + name + " already exists" );
				return false;
			}

			return true;
		}
	}
}
