/*
 * Answers user questions against GlobalVars.GlobalListEmployee. It lists the employees mapped to
 * SystemUser models through the SmartApp inherited from SmartAppObject. It also checks a password
 * for the first employee whose Name matches the given user name.
 */
using AutoMapper;
using VelvaTo.Core.Models;
using VelvaTo.XD.BaseObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using XDPeople.Data;
using XDPeople.Entities;

namespace VelvaTo.XD.Controllers.Sage
{
    public class UserController : SmartAppObject
    {
        public EmailConfiguration GetUserEmailConfiguration(List<SystemUser> systemUsers,
            string systemUserGUID)
        {
            return null;
        }
        public List<SystemUser> GetSystemUsers()
        {
            return this.SmartApp
                .SageControllers
                .RepositoriesMappingProfile
                .Configuration
                .CreateMapper()
                .Map<IEnumerable<SystemUser>>(XDPeople.Utils.GlobalVars.GlobalListEmployee)
                .ToList();
        }

        public bool VerifyUserPassword(string username, string password)
        {
            // Names are compared exactly, and only the first match is checked; an unknown name
            // returns false without calling UserProvider.
            var user = XDPeople.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(fod => fod.Name == username);
            if (user == null)
                return false;

            return new UserProvider().ValidateUserCredentials(user, password);
        }

        private Core.Enums.Enums.EmailMethod GetEmailMethod(EmailSettings emailSettings)
        {
            // Reads Method by reflection; if the property is missing, or its text is not an
            // EmailMethod name, the enum's default value is returned.
            var methodProperty = emailSettings.GetType().GetProperty("Method");
            if (methodProperty != null)
            {
                var methodValue = methodProperty.GetValue(emailSettings)?.ToString();
                if (Enum.TryParse(methodValue, out Core.Enums.Enums.EmailMethod method))
                {
                    return method;
                }
            }
            return default;
        }
    }
}
