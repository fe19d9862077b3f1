// Stand-in for the sign-in service's client: the signed-in account is the machine's user.
using System;
using System.Threading.Tasks;

namespace Contract.Common
{
    public class AccountsClient
    {
        static readonly AccountsClient instance = new AccountsClient();

        public static AccountsClient Instance()
        {
            return instance;
        }

        public Task<string> GetIxtelinUserLoginId()
        {
            return Task.FromResult(Environment.UserName);
        }
    }
}
