/*
 * Registration form that adds a six-character code and a client flag to RegisterViewModel.
 */
using System.ComponentModel.DataAnnotations;

namespace Dallanix.Logic.Models
{
    public class AISRegisterViewModel : RegisterViewModel
    {
        /// <summary>
        /// The minimum and maximum length are both 6, so only exactly six characters pass.
        /// </summary>
        [Required]
        [StringLength(6, ErrorMessage = "The {0} must be at least {2} characters long.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "AIS Code")]
        public string OneTimePassword { get; set; }

        public bool IsClientSME { get; set; }
    }
}
