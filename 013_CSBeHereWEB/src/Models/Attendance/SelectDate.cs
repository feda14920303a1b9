/*
 * Holds one month chosen in a form, displayed as month and year through the MM-yyyy format.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CSBeHereWEB.Models.Attendance
{
    public class SelectDate
    {
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString ="{0:MM-yyyy}")]
        public DateTime month { get; set; }

    }
}
