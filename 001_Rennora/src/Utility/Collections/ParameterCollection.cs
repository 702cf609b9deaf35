/*
 * Typed Parameter collection over the name index, with a zero-based indexer and a by-name indexer.
 * Its two copy methods match parameters by name and skip names the target lacks.
 */
using System;

namespace Rennora.Utility.Collections
{
	public class ParameterCollection:NamedItemBaseCollection
	{
		public Parameter this[int index]
		{
			get
			{
				return (Parameter)(InternalArray[index]);
			}
		}

		public Parameter this[string name]
		{
			get
			{
				return GetItemByName(name);
			}
		}

		public void CopyValuesTo(ParameterCollection destinationParameters)
		{
            Parameter destinationParameter;

			foreach(Parameter sourceParameter in this)
			{
				destinationParameter = destinationParameters.FindItemByName(sourceParameter.Name);

				if(destinationParameter != null)
				{
					// Copies only Value, read through the getter, so a source whose value is null
					// passes its default on as the target's value.
					destinationParameter.Value = sourceParameter.Value;
				}
			}
		}
		public void CopyValuesFrom(ParameterCollection sourceParameters)
		{
			Parameter destinationParameter;

			foreach(Parameter sourceParameter in sourceParameters)
			{
				destinationParameter = FindItemByName(sourceParameter.Name);

				if(destinationParameter != null)
				{
					destinationParameter.Value = sourceParameter.Value;
				}
			}
		}

		public void Add(Parameter parameter)
		{
			base.Add(parameter);
		}

		/// <summary>
		/// Hides the base method to return Parameter; an absent name gives null.
		/// </summary>
		public new Parameter GetItemByName(string name)
		{
			return (Parameter) base.GetItemByName(name);
		}

		public new Parameter FindItemByName(string name)
		{
			try
			{
				return GetItemByName(name);
			}			
			catch(Exception)
			{
				return null;
			}
		}
	}
}
