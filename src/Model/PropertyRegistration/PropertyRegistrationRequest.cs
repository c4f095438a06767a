/*
 * Property registration request whose endpoint id and mode are fixed at construction. The reply
 * topic is assigned later by the sender. A null customer-property dictionary is replaced by an
 * empty one, so CustomerProperties is never null.
 */
using System;
using System.Collections.Generic;
namespace QuasaVik.Model.PropertyRegistration
{
    public class PropertyRegistrationRequest
    {
        public enum RegistrationMode
        {
            Register,
            Query
        }


        Dictionary<String, String> _customerProperties = new Dictionary<string, string>();

        public PropertyRegistrationRequest(String endPointId, RegistrationMode mode, Dictionary<String, String> customerProperties)
        {
            // An empty id is rejected too, also with ArgumentNullException.
            if (string.IsNullOrEmpty(endPointId)) throw new ArgumentNullException("endPointId");
            this.Mode = mode;
            this.EndPointId = endPointId;
            if (customerProperties != null)
            {
                // The caller's dictionary is kept by reference, so the caller's later changes show
                // up in this request.
                _customerProperties = customerProperties;
            }
        }

        public RegistrationMode Mode
        {
            get;
            private set;
        }

        public String EndPointId
        {
            get;
            private set;
        }

        public String ResponseTopic
        {
            get;
            set;
        }

        public Dictionary<String, String> CustomerProperties
        {
            get { return _customerProperties; }
        }

    }
}
