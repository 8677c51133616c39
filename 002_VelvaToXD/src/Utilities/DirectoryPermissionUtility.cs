/*
 * Lists the accounts, other than system, administrators, creator-owner and one fixed service SID,
 * that are allowed to write into a directory, or into the nearest existing ancestor of a missing
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace VelvaTo.XD.Utilities;

public static class DirectoryPermissionUtility
{
	private static readonly SecurityIdentifier[] _trustedSids =
	[
		new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
		new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
		new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null),
		new SecurityIdentifier("S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464"), // NT Service
    ];

	/// <summary>
	/// Any one of these rights is enough for a rule to be reported.
	/// </summary>
	private const FileSystemRights _plantingRights =
		FileSystemRights.WriteData
		| FileSystemRights.AppendData
		| FileSystemRights.ChangePermissions
		| FileSystemRights.TakeOwnership;

	/// <summary>
	/// Only Allow rules that apply to the directory itself count; inherit-only rules are excluded.
	/// When no ancestor exists, checkedDirectory is null and the list is empty.
	/// </summary>
	public static List<string> GetNonAdminWriters(string directory, out string checkedDirectory)
	{
		var dir = new DirectoryInfo(directory);
		while (dir is not null && !dir.Exists)
			dir = dir.Parent;
		checkedDirectory = dir?.FullName;
		if (dir is null)
			return new();

		return dir.GetAccessControl(AccessControlSections.Access)
			.GetAccessRules(
				includeExplicit: true,
				includeInherited: true,
				typeof(SecurityIdentifier)
			)
			.Cast<FileSystemAccessRule>()
			.Where(rule =>
				rule.AccessControlType == AccessControlType.Allow &&
				(rule.PropagationFlags & PropagationFlags.InheritOnly) == 0 &&
				(rule.FileSystemRights & _plantingRights) != 0 &&
				!_trustedSids.Contains(rule.IdentityReference)
			)
			.Select(rule => ToAccountName((SecurityIdentifier)rule.IdentityReference))
			.Distinct()
			.ToList();
	}

	/// <summary>
	/// Falls back to the raw SID string when no account name can be found for it.
	/// </summary>
	static string ToAccountName(SecurityIdentifier sid)
	{
		try
		{
			return sid.Translate(typeof(NTAccount)).Value;
		}
		catch (IdentityNotMappedException)
		{
			// 的确存在，极少数，D快访问控制，还给没有映射到账户的 unknown sid 授权写入权限的设置方式。
			return sid.Value;
		}
	}
}
