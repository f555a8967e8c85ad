using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Data;
using Pelrovan.Common;
using PelroVan.Common.Serialization;


namespace PelroVan.Common.Analysis.DataObjects
{
	/// <summary>
	/// Abstract base class for all data object
	/// </summary>
  [Serializable]
	public abstract class DataObjectBase<T> : SerializableClass<T>, IDisposable, IGuidIdentifiable
	{
		#region MembersVariables
		/// <summary>
		/// Id
		/// </summary>
		[DataMember(Name = "Id")]
		protected string m_strId;

		/// <summary>
		/// Description
		/// </summary>
		[DataMember(Name = "Description")]
		protected string m_strDescription;

		/// <summary>
		/// Comments
		/// </summary>
		[DataMember(Name = "Comments")]
		protected string m_strComments;

		/// <summary>
		/// Version id
		/// </summary>
		[DataMember(Name = "VersionId")]
		protected string m_strVersionId;

		/// <summary>
		/// Created
		/// </summary>
		[DataMember(Name = "Created")]
		protected DateTime m_created;

		/// <summary>
		/// CreatedBy
		/// </summary>
		[DataMember(Name = "CreatedBy")]
		protected string m_strCreatedBy;

		/// <summary>
		/// LastChanged
		/// </summary>
		[DataMember(Name = "LastChanged")]
		protected DateTime m_lastChanged;

		/// <summary>
		/// LastChangedBy
		/// </summary>
		[DataMember(Name = "LastChangedBy")]
		protected string m_strLastChangedBy;

		/// <summary>
		/// Name
		/// </summary>
		[DataMember(Name = "Name")]
		protected string m_strName;

    /// <summary>
    /// Guid
    /// </summary>
    protected Guid m_guid;
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		public string Id
		{
			get { return m_strId; }
			set { m_strId = value; }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return m_strDescription; }
			set { m_strDescription = value; }
		}

		/// <summary>
		/// Gets or sets the comments.
		/// </summary>
		/// <value>The comments.</value>
		public string Comments
		{
			get { return m_strComments; }
			set { m_strComments = value; }
		}

    /// <summary>
    /// Gets or sets the version id.
    /// </summary>
    /// <value>The version id.</value>
		public string VersionId
		{
			get { return m_strVersionId; }
			set { m_strVersionId = value; }
		}

		/// <summary>
		/// Gets or sets the created.
		/// </summary>
		/// <value>The created.</value>
		public DateTime Created
		{
			get { return m_created; }
			set { m_created = value; }
		}

		/// <summary>
		/// Gets or sets the created by.
		/// </summary>
		/// <value>The created by.</value>
		public string CreatedBy
		{
			get { return m_strCreatedBy; }
			set { m_strCreatedBy = value; }
		}

		/// <summary>
		/// Gets or sets the last changed.
		/// </summary>
		/// <value>The last changed.</value>
		public DateTime LastChanged
		{
			get { return m_lastChanged; }
			set { m_lastChanged = value; }
		}

		/// <summary>
		/// Gets or sets the last changed by.
		/// </summary>
		/// <value>The last changed by.</value>
		public string LastChangedBy
		{
			get { return m_strLastChangedBy; }
			set { m_strLastChangedBy = value; }
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return m_strName; }
			set
			{
				if (m_strName != value)
				{
					m_strName = value;
				}
			}
		}
		#endregion

		/// <summary>
		/// Default constructor
		/// </summary>
		protected DataObjectBase()
		{
			m_strId   = "Default_id_" + Guid.NewGuid().ToString();
			m_strName = "Default";
      m_guid = Guid.NewGuid();
		}


		/// <summary>
		/// Constructor with id parameter
		/// </summary>
		/// <param name="id">the id</param>
		protected DataObjectBase(string id)
            : this()      
		{
			m_strId = id;
		}

		/// <summary>
		/// Constructor with id and name parameter
		/// </summary>
		/// <param name="id">the id</param>
		/// <param name="name">the name </param>
		protected DataObjectBase(string id, string name)
		{
			m_strId   = id;
			m_strName = name;
      m_guid = Guid.NewGuid();
		}


    protected DataObjectBase(string id, string name, Guid guid)
    {
      m_strId = id;
      m_strName = name;
      m_guid = guid;
    }
		/// <summary>
		/// Loads from DataRow.
		/// </summary>
		/// <param name="source">Source contains data</param>
		public virtual void Load(DataRow source)
		{
			try
			{
				if (source.Table.Columns.IndexOf("Comments") > -1) m_strComments = GetString(source["Comments"]);
				if (source.Table.Columns.IndexOf("Created") > -1) m_created = GetDateTime(source["Created"]);
				if (source.Table.Columns.IndexOf("CreatedBy") > -1) m_strCreatedBy = GetString(source["CreatedBy"]);
				if (source.Table.Columns.IndexOf("LastChanged") > -1) m_lastChanged = GetDateTime(source["LastChanged"]);
				if (source.Table.Columns.IndexOf("LastChangedBy") > -1) m_strLastChangedBy = GetString(source["LastChangedBy"]);
				if (source.Table.Columns.IndexOf("Description") > -1) m_strDescription = GetString(source["Description"]);
        if (source.Table.Columns.IndexOf("VerID") > -1) m_strVersionId = GetString(source["VerID"]);
				if (source.Table.Columns.IndexOf("Name") > -1) m_strName = GetString(source["Name"]);

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Gets the int from the object passed in.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns>-1 if the object is null; otherwise the value</returns>
		protected int GetInt(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return -1;
			}
			else
			{
				int i;
				if (int.TryParse(obj.ToString(), out i))
				{
					return i;
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// Gets the nullable int from the object passed in.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns>null if the object is null or conversion is invalid; otherwise the value</returns>
		protected int? GetNullableInt(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return null;
			}
			else
			{
				int? result = null;
				int parsed;
				if (int.TryParse(obj.ToString(), out parsed))
				{
					result = parsed;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the nullable long from the object passed in.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns>null if the object is null or conversion is invalid; otherwise the value</returns>
		protected long? GetNullableLong(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return null;
			}
			else
			{
				long? result = null;
				long parsed;
				if (long.TryParse(obj.ToString(), out parsed))
				{
					result = parsed;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the nullable date time.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns>null if the object is null or conversion is invalid; otherwise the value</returns>
		protected DateTime? GetNullableDateTime(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return null;
			}
			else
			{
				DateTime dateTime;
				if (DateTime.TryParse(obj.ToString(), out dateTime))
				{
					return dateTime;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the nullable float.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected float? GetNullableFloat(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return null;
			}
			else
			{
				float f;
				if (float.TryParse(obj.ToString(), out f))
				{
					return f;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the nullable value of a structure
		/// </summary>
		/// <typeparam name="TP">Type must be a structure</typeparam>
		/// <param name="obj">The obj.</param>
		/// <returns>null if the object is null or conversion is invalid; otherwise the value</returns>
		protected TP? GetNullable<TP>(object obj) where TP : struct
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return null;
			}
			else
			{

				return (TP?)obj;
			}

		}

    /// <summary>
    /// Gets the value of specified object
    /// </summary>
    /// <typeparam name="TP"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    protected TP GetValue<TP>(object obj) 
    {
      if (Convert.IsDBNull(obj) || obj == null)
      {
        return default(TP);
      }
      else
      {
        return (TP)obj;
      }
    }
		/// <summary>
		/// Gets the long from the object passed in.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected long GetLong(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return -1;
			}
			else
			{
				long i;
				if (long.TryParse(obj.ToString(), out i))
				{
					return i;
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// Gets the string from the object passed in.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected string GetString(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return null;
			}
			else
			{
				return obj.ToString();
			}
		}

        /// <summary>
        /// Gets the string from the object passed in.
        /// If object is null, assume the value of the parameter, valueIfNull
        /// </summary>
        /// <param name="obj">the object which to extract string from</param>
        /// <param name="valueIfNull">the value to assume when object is null</param>
        /// <returns></returns>
        protected string GetString(object obj, string valueIfNull)
        {
            if (Convert.IsDBNull(obj) || obj == null)
            {
                return valueIfNull;
            }
            else
            {
                return obj.ToString();
            }
        }

		/// <summary>
		/// Gets the bytes.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected byte[] GetBytes(object obj)
		{
			if (obj != null)
			{
				return obj as byte[];
			}
			else
			{
				return null;
			}

		}

		/// <summary>
		/// Gets the byte.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected byte GetByte(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return 0;
			}
			else
			{
				byte b;
				if (byte.TryParse(obj.ToString(), out b))
				{
					return b;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Gets the date time.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected DateTime GetDateTime(object obj)
		{
			if (Convert.IsDBNull(obj) || obj == null)
			{
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
			else
			{
				DateTime dateTime;
				if (DateTime.TryParse(obj.ToString(), out dateTime))
				{
					return obj is DateTime ? (DateTime)obj : dateTime;
				}
				else
				{
					return new DateTime(1900, 1, 1, 0, 0, 0);
				}
			}
		}

        /// <summary>
        /// Gets the DateTime value
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected DateTime GetDateTimeValue(object obj)
        {
            if (Convert.IsDBNull(obj) || obj == null)
            {
                return default(DateTime);
            }
            else
            {
                DateTime dateTime;
                if (DateTime.TryParse(obj.ToString(), out dateTime))
                {
                    return obj is DateTime ? (DateTime)obj : dateTime;
                }
                else
                {
                    return default(DateTime);
                }
            }
        }

		/// <summary>
		/// Gets the bool from the object passed in.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected bool GetBool(object obj)
		{
			if (obj != null && !Convert.IsDBNull(obj)) return (bool)obj; else return false;
		}


        /// <summary>
        /// Gets the bool from the object passed in.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        protected bool GetBool(object obj, bool assumeWhenNull)
        {
            if (assumeWhenNull)
                return (obj == null || Convert.IsDBNull(obj) || (bool)obj);
            else
                return (obj != null && !Convert.IsDBNull(obj) && (bool)obj);
        }

		/// <summary>
		/// Gets the float from the object passed in.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected float GetFloat(object obj)
		{
			if (obj == null)
				return 0;

			if (Convert.IsDBNull(obj))
			{
				return 0;
			}
			else
			{
				try
				{
					return (float)Convert.ToDouble(obj);
				}
				catch (Exception)
				{
          return float.NaN;
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion

    #region IGuidIdentifiable Members

    public Guid Guid
    {
      get
      {
        return m_guid;
      }
      set
      {
        m_guid = value;
      }
    }

    #endregion
    /// <summary>
    /// Converts content to a string array
    /// </summary>
    /// <returns></returns>
    public abstract object[] ToItemArray();
	}
}
