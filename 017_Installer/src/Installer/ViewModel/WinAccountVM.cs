/*
 * View-model for an admin Windows account. It lists local groups, builds the qualified account
 * name, and validates the name and a twice-entered password through IDataErrorInfo. Error and
 * Password both reuse the indexer's per-field checks. Setters raise change notifications for
 * dependent properties, so bound views re-evaluate them when an input changes.
 */
using Lantavex.Base;
using Library;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Security;

namespace Installer.ViewModel
{
    public class WinAccountVM : VMBase, IDataErrorInfo
    {
        private ISet<string> _userGroups;

        private string _selectedUserGroup;

        public ISet<string> UserGroups
        {
            get { 
                // Filled on first read from CSWinAccounts.GetGroups by storing each group's name.
                // That first read also selects "Users", whether or not such a group was found.
                if(_userGroups == null)
                {
                    _userGroups = new HashSet<String>();
                    foreach (DirectoryEntry de in CSWinAccounts.GetGroups())
                    {
                        _userGroups.Add(de.Name);
                    }
                    SelectedUserGroup = "Users";
                }
                return _userGroups; 
            }
        }

        public string SelectedUserGroup { 
            get { return _selectedUserGroup; }
            set
            {
                SetProperty(ref _selectedUserGroup, value);
            }
        }

        private string _adminAccountName = "CSBeHereAdmin";

        public string AdminAccountName
        {
            get { return _adminAccountName; }
            set { 
                SetProperty(ref _adminAccountName, value);
                // AdminAccountFullName is derived from this name, so its change is announced too.
                RaisePropertyChanged(nameof(AdminAccountFullName));
            }
        }

        private Boolean RunningOnDomainController()
        {
            // A ProductType of LanmanNT marks a domain controller. When the value is missing,
            // GetValue returns the given default null and the comparison is false.
            return "LanmanNT".Equals(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", null));
        }

        public string AdminAccountFullName
        {
            get { 
                // On a domain controller the name is prefixed with the domain, otherwise with the
                // machine name: CSBeHereAdmin becomes HOST\CSBeHereAdmin.
                if(RunningOnDomainController())
                {
                    return Environment.UserDomainName + "\\" + _adminAccountName;
                }
                return Environment.MachineName + "\\" + _adminAccountName; 
            }
        }


        private SecureString _pwd1;

        public SecureString Password1
        {
            get { return _pwd1; }
            set
            {
                SetProperty(ref _pwd1, value);
                // Password2's check compares against Password1, so Password2's change is raised
                // too, to refresh its validation.
                RaisePropertyChanged(nameof(Password2));
            }
        }

        private SecureString _pwd2;

        public SecureString Password2
        {
            get { return _pwd2; }
            set
            {
                SetProperty(ref _pwd2, value);
            }
        }


        /// <summary>
        /// Throws ApplicationException when the password is empty or the two passwords differ.
        /// Otherwise it returns Password1 as plain text.
        /// </summary>
        public string Password 
        {
            get {
                if (this["Password1"] != null)
                    throw new ApplicationException("Validation failed: " + this["Password1"]);
                if (this["Password2"] != null)
                    throw new ApplicationException("Validation failed: " + this["Password2"]);
                return Unsecure(_pwd1);
            }
        }


        public string Error
        {
            get
            {
                // Each failing field adds a line starting with a newline. With no failures, null
                // is returned, meaning no error.
                string result = "";
                    if (this["Password1"]!=null)
                        result += "\n" + this["Password1"];
                    if (this["Password2"] != null)
                        result += "\n" + this["Password2"]; 
                    if (this["AdminAccountName"] != null)
                        result += "\n" + this["AdminAccountName"];
                return result == "" ? null : result;
            }
        }

        public string this[string columnName]
        {
            get
            {
                // Returns a message for an invalid field. It returns null when the field is valid
                // or is not one of the three checked names.
                switch (columnName)
                {
                    case "Password1":
                        if (String.IsNullOrEmpty(Unsecure(_pwd1)))
                            return "Heslo je prázdné";
                        break; 
                    case "Password2":
                        // The plain-text forms are compared, so two passwords with the same
                        // characters count as equal.
                        if (Unsecure(_pwd1) != Unsecure(_pwd2))
                            return "Hesla jsou různá";
                        break; 
                    case "AdminAccountName":
                        // Blank names are rejected first; the character check runs only on a
                        // non-blank name.
                        if (String.IsNullOrWhiteSpace(AdminAccountName))
                        {
                            return "Zadejte název účtu";
                        }
                        else if (!CSWinAccounts.IsAccountNameValid(AdminAccountName))
                        {
                            return "Název účtu obsahuje neplatné znaky";
                        }
                           break;
                }
                return null;
            }
        }

        private String Unsecure(SecureString ss)
        {
            // Turns the SecureString into a plain string through NetworkCredential's Password
            // property, for validation and for the Password getter.
            return new System.Net.NetworkCredential(string.Empty, ss).Password;
        }
    }
}
