/*
 * Result of a property registration carrying customer properties. A null dictionary passed in is
 * replaced by an empty one, so CustomerProperties is never null.
 */
using System;
using System.Collections.Generic;
namespace QuasaVik.Model.PropertyRegistration
{
    public class PropertyRegistrationResponse
    {
        Dictionary<String, String> _customerProperties = new Dictionary<String, String>();

        public PropertyRegistrationResponse(Dictionary<String, String> customerProperties)
        {
            if (customerProperties != null)
            {
                // The given dictionary is stored by reference, not copied.
                _customerProperties = customerProperties;
            }
        }

        public Dictionary<String, String> CustomerProperties
        {
            get
            {
                return _customerProperties;
            }
        }
    }
}
