/*
 * Checks an object's public instance fields through attributes derived from ValidationAttribute.
 * Validator.Validate calls each such attribute's Validate with the object and field and stops at
 * the first false. The attributes shown here throw ValidationException with a resource key and
 * arguments instead of returning false, so their failures arrive as exceptions. Properties may
 * carry these attributes, but only fields are examined.
 */
using System;
using System.Reflection;

namespace Rennora.Utility
{
    public class Validator
    {
        private Validator()
        {
        }

        public static bool Validate(object obj)
        {
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                foreach (object attribute in field.GetCustomAttributes(true))
                {
                    if (attribute is ValidationAttribute)
                    {
                        ValidationAttribute validationAttribute =
                            (ValidationAttribute)attribute;

                        if (!validationAttribute.Validate(obj, field))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public abstract class ValidationAttribute : Attribute
    {
        public abstract bool Validate(object obj, FieldInfo field);
    }

    public class NotNullValidationAttribute : ValidationAttribute
    {
        public override bool Validate(object obj, FieldInfo field)
        {
            object val = field.GetValue(obj);
            // Null, or a value whose ToString is empty, counts as missing; the field name fills
            // the message.
            if (val == null ||
                val.ToString().Length == 0)
            {
                throw new ValidationException(Resources.RequiredMsg,
                    new object[] {field.Name});
            }

            return true;
        }
    }

    public class MaxStringLengthValidationAttribute : ValidationAttribute
    {
        /// <summary>
        /// Replaced by the constructor argument.
        /// </summary>
        public int MaxLength = -1;

        public MaxStringLengthValidationAttribute(int maxLength)
        {
            MaxLength = maxLength;
        }
        public override bool Validate(object obj, FieldInfo field)
        {
            // Convert.ToString turns null into "", so a null field passes this check. Example:
            // MaxLength 5 and "abcdef" throws with the name, the limit and the value.
            if (Convert.ToString(field.GetValue(obj)).Length > MaxLength)
            {
                throw new ValidationException(Resources.InvalidMaxLengthMsg,
                    new object[] {field.Name, MaxLength, field.GetValue(obj)});
            }

            return true;
        }
    }

    public class MinStringLengthValidationAttribute : ValidationAttribute
    {
        public int MinLength = -1;

        public MinStringLengthValidationAttribute(int minLength)
        {
            MinLength = minLength;
        }

        public override bool Validate(object obj, FieldInfo field)
        {
            // Example: MinLength 3 and "ab" throws; a null field reads as "" and fails any
            // MinLength above 0.
            if (Convert.ToString(field.GetValue(obj)).Length < MinLength)
            {
                throw new ValidationException(Resources.InvalidMinLengthMsg,
                    new object[] {field.Name, MinLength, field.GetValue(obj)});
            }

            return true;
        }
    }
}
