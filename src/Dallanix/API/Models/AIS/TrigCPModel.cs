/*
 * Data shapes for an XML exchange: a request sent under a fixed root element and namespace, and a
 * response holding an operation status and a product sequence string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace Dallanix.API.Models.AIS
{
    /// <summary>
    /// XmlSerializer uses this element name and namespace for the root, not the class name.
    /// </summary>
    [XmlRoot(ElementName = "TrigCPRequest", Namespace = "http://Ais.co.th/appFunc")]
    [Serializable]
    public class TrigCPRequest{
        public string UserName { get; set; }
        public string OrderRef { get; set; }
        public string OrderDesc { get; set; }
        public string TransId { get; set; }
        public string TransDate { get; set; }
        public string NType { get; set; }
        public string SubscriberNumber { get; set; }
        public TrigCPAction Action{ get; set; }
        public string NewSubscriberNumber { get; set; }
        public string CType { get; set; }
        public string ProductName { get; set; }
        public string ProductStart { get; set; }
        public string ProductEnd { get; set; }
        public string ProductSequence { get; set; }
        public string Email { get; set; }
    }

    public class TrigCPResponse {
        public OperationStatus OperationStatus { get; set; }
        /// <summary>
        /// With default XML serialization, the element name follows the property name exactly, so
        /// renaming this property changes the serialized element.
        /// </summary>
        public string ProductSequece { get; set; }
    }

    public class OperationStatus {
        public string OrderRef { get; set; }
        /// <summary>
        /// Typed as int, so deserializing non-numeric text here fails.
        /// </summary>
        public int ResponseCode { get; set; }
        public string Description { get; set; }
    }
}
