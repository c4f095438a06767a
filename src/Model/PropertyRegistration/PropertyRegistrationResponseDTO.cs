/*
 * Wire shape of a property registration response. Unlike PropertyRegistrationResponse, its setter
 * lets CustomerProperties become null; the response constructor then substitutes an empty
 * dictionary.
 */
using System;
using System.Collections.Generic;
namespace QuasaVik.Model.PropertyRegistration
{
    public class PropertyRegistrationResponseDTO
    {
        Dictionary<String, String> _customerProperties = new Dictionary<String, String>();

        public Dictionary<String, String> CustomerProperties
        {
            get
            {
                return _customerProperties;
            }
            set
            {
                _customerProperties = value;
            }
        }

    }
}
