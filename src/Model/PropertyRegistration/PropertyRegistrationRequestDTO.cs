/*
 * Wire shape of a property registration request. Mode holds the enum member name as text. The
 * dictionary starts empty, but its setter accepts any value, including null.
 */
using System;
using System.Collections.Generic;
namespace QuasaVik.Model.PropertyRegistration
{
    public class PropertyRegistrationRequestDTO
    {
        Dictionary<String, String> _customerProperties = new Dictionary<String, String>();

        public Dictionary<String, String> CustomerProperties
        {
            get { return _customerProperties; }
            set { _customerProperties = value; }
        }

        public String Mode
        {
            get;
            set;
        }

        public String EndPointId
        {
            get;
            set;
        }

        public String ResponseTopic
        {
            get;
            set;
        }

    }
}
