using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Utils
{
    public static class SocialServiceHelper
    {
        /// <summary>
        /// Returns true without showing the prompt when nothing is requested; false when the user
        /// declines the prompt.
        /// </summary>
        public static async Task<bool> RequestPermsWithPopup(this ISocialService socialService, Func<Task<bool>> popupRequest, List<string> requestPerms)
        {
            //Проверка на наличие новых пермишенов в запросе
            if (requestPerms == null || requestPerms.Count == 0)
            {
                return true;
            }

            if (await popupRequest())
            {
                await socialService.RequestNewPermissions(requestPerms);
                // The result comes from re-checking the permissions, not from the request call, so
                // a partial grant yields false.
                return await socialService.IsPermissionsGranted(requestPerms);
            }

            return false;
        }

        public static async Task<bool> RequestPermsWithPopupPreCheck(this ISocialService socialService, Func<Task<bool>> popupRequest, List<string> requestPerms)
        {
            // CheckPermissions narrows the list first, so the prompt shows only when it returns at
            // least one permission.
            return await socialService.RequestPermsWithPopup(popupRequest, await socialService.CheckPermissions(requestPerms));
        }

        /// <summary>
        /// A friend's name as shown in lists: the first name, then the last name when there is one.
        /// </summary>
        public static string GetFriendFullName(this string firstName, string lastName)
        {
            return string.IsNullOrEmpty(lastName) ? firstName : firstName + " " + lastName;
        }
    }
}
