/*
 * Builds an Identity item from cached identity data without querying the database. The cache is
 * asked for the identity by id, and the item's id, name, keyed name and alias flag are copied from
 * the result. A non-empty role name is also added as visibility_role.
 */
using Innovator = Aras.IOM.Innovator;
using Item = Aras.IOM.Item;
using IServerConnection = Aras.IOM.IServerConnection;
using Aras.Server.Core;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetIdentityHandler : IActionHandler<GetIdentity, Item>
    {
        private readonly ICacheIdentity _cacheIdentity;
        private readonly IServerConnection _serverConnection;

        public GetIdentityHandler(
            ICacheIdentity cacheIdentity,
            IServerConnection serverConnection)
        {
            _cacheIdentity = cacheIdentity;
            _serverConnection = serverConnection;
        }

        public Item Invoke(GetIdentity action)
        {
            string mIdIdentity = action.IdentityId;
            string roleName = action.RoleName;
            var mInfIdentity = _cacheIdentity.GetIdentityInfo(CriteriaType.Id, mIdIdentity, true);
            var inn = new Innovator(_serverConnection);
            var mItmIdentity = inn.newItem("Identity");
            // The id is written both as the item's id attribute and as its id property.
            mItmIdentity.setAttribute("id", mInfIdentity.Id);
            mItmIdentity.setProperty("id", mInfIdentity.Id);
            mItmIdentity.setProperty("name", mInfIdentity.Name);
            mItmIdentity.setProperty("keyed_name", mInfIdentity.KeyedName);
            // The boolean alias flag is stored as the string "1" or "0".
            mItmIdentity.setProperty("is_alias", mInfIdentity.IsAlias ? "1" : "0");
            // Removing isNew makes the item read as an existing identity rather than one to be
            // created.
            mItmIdentity.removeAttribute("isNew");
            if (!string.IsNullOrEmpty(roleName))
            {
                mItmIdentity.setProperty("visibility_role", roleName);
            }

            return mItmIdentity;
        }
    }
}
