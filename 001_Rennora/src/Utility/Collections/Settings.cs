using System;

namespace Rennora.Utility.Collections
{
	/// <summary>
	/// An individual application/user setting
	/// </summary>
	public class Setting
	{
        private string name;
        private object value;
		private bool isDirty = false;
		private object oldValue;

        /// <summary>
        /// Parameterless default constructor
        /// Obligatory for XmlSerializer
        /// </summary>
        public Setting()
        {

        }

		/// <summary>
		/// Creates a new setting populated with the given name and value
		/// </summary>
		public Setting(string name, object value)
		{
			this.Name = name;
            this.Value = value;
            // A newly created setting counts as changed until Commit.
            isDirty = true;

		}

		/// <summary>
		/// The value of the given setting
		/// </summary>
		public object Value
		{
			get{return value;}
			set
			{
				// This compares references. Two separately boxed equal numbers count as a change,
				// while the same instance does not.
				if(this.value != value) 
				{
					// oldValue is captured only on the first change after a commit, so later edits
					// keep the committed value.
					if(!IsDirty) 
					{
						oldValue = this.value;
					}

					this.value = value;

					isDirty = true;
				}
			}
		}

		/// <summary>
		/// String name of the setting
		/// </summary>
		public string Name
		{
			get{return name;}
			set{name = value;}
		}

		/// <summary>
		/// Boolean value representing whether or not the given setting
		/// has been changed
		/// </summary>
		public bool IsDirty
		{
			get{return isDirty;}
		}

		/// <summary>
		/// Discards the changed value
		/// </summary>
		public void Reset()
		{
			this.value = oldValue;
			isDirty = false;
		}

		/// <summary>
		/// Accepts the changed value and saves it as the old value.
		/// </summary>
		public void Commit()
		{
			// Clears the dirty flag and makes the current value the baseline for later changes.
			isDirty = false;
			oldValue = value;
		}

	}

	/// <summary>
	/// A collection of settings. Represents the current user/app settings
	/// </summary>
	public class SettingsCollection : BaseCollection
	{
		public Setting this[int index]
		{
			get
			{
				return (Setting)(InternalArray[index]);
			}
		}

		/// <summary>
		/// Reading returns the Setting object, not its value. Writing adds a new setting or updates
		/// an existing one.
		/// </summary>
		public object this[string name]
		{
			get
			{
				return FindSetting(name);
			}
			set
			{
				Setting setting = FindSetting(name);

				if(setting == null) 
				{
					this.Add(new Setting(name, value));
				}
				else
				{
					setting.Value = value;
				}
			}
		}

		/// <summary>
		/// Adds the setting only when no setting with that name exists. Existing values are left
		/// alone.
		/// </summary>
		public void DefaultSetting(string name, object defaultValue)
		{
			Setting setting = FindSetting(name);

			if(setting == null) 
			{
				this.Add(name, defaultValue);
			}
		}

		/// <summary>
		/// Linear search by exact, case-sensitive name. The first match wins.
		/// </summary>
		private Setting FindSetting(string name)
		{
			foreach(Setting setting in this) 
			{
				if(setting.Name == name)
				{
					return setting;
				}
			}

			return null;
		}

		public int Add(Setting Setting)
		{
			return base.Add(Setting);
		}
		
		public int Add(string name, object value)
		{
			return this.Add(new Setting(name, value));
		}

		/// <summary>
		/// Discards all the changed settings returning them to the 
		/// state they were in previous to the last call to Commit()
		/// </summary>
		public void Rollback()
		{
			foreach(Setting setting in this) 
			{
				setting.Reset();
			}
		}

		/// <summary>
		/// Accepts all the changed settings and commits their new values
		/// </summary>
		public void Commit()
		{
			foreach(Setting setting in this) 
			{
				setting.Commit();
			}
		}

		/// <summary>
		/// Returns all the settings in this settings collection which have
		/// been modified
		/// </summary>
		public SettingsCollection GetDirtySettingsInCollection()
		{
			// The result holds the same Setting instances, so committing through it also commits
			// them here.
			SettingsCollection settings = new SettingsCollection();

			foreach(Setting setting in this) 
			{
				if(setting.IsDirty) 
				{
					settings.Add(setting);
				}
			}

			return settings;
		}

		/// <summary>
		/// Returns true if this settings collection does not share the same values
		/// as the commited values.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return GetIsDirty();
			}
		}

		private bool GetIsDirty()
		{
			foreach(Setting setting in this) 
			{
				if(setting.IsDirty) 
				{
					return true;
				}
			}

			return false;
		}
	}
}
