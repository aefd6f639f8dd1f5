using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Qualara.Db;
using qualara.Helpers;

namespace dornenix {
	partial class Program {
		/// <summary>
		/// Mails the template to the users of every profile that belongs to a company.
		/// </summary>
		private static void FindRolesAndSend(UdpsysContext axCtx, QualaraContext ctx, List<QUALARA_smb_well> wells, IIdentity identity, string bodyName, string subject)
		{
			var users = axCtx.udp_Profiles.Where(p => p.uidCompany != null)
				.Join(axCtx.udp_UserProfiles, p => p.id, up => up.idProfile, (p, up) => up.idUser)
				.Join(axCtx.udp_Users, id => id, u => u.id, (id, u) => u.name)
				.Distinct()
				.ToArray();
			if(users.Any())
			{
				NotificationHelper.SendNotification(identity, bodyName, subject, null, string.Join(";", users), null);
			}
		}
	}
}
