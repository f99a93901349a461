/*
 * Customer id and names; Newtonsoft.Json does not read DisplayName attributes to choose JSON
 * member names, unlike JsonProperty.
 */
using System.ComponentModel;

namespace Zenlelin.Common.Domain.Models.Licensing
{
    public class Customer
    {
        [DisplayName("id")]
        public int Id { get; set; }

        [DisplayName("first_name")]
        public string FirstName { get; set; }

        [DisplayName("last_name")]
        public string LastName { get; set; }
    }
}
