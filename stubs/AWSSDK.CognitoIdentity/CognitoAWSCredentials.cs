// Stand-in for AWSSDK.CognitoIdentity (not served here). Cognito is a sign-in service, so the
// credentials are handed on to the AWS SDK's own environment-variable credentials
// (AWS_ACCESS_KEY_ID, AWS_SECRET_ACCESS_KEY), which the start command and the tests set.
using Amazon;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }

        public override ImmutableCredentials GetCredentials()
        {
            return new EnvironmentVariablesAWSCredentials().GetCredentials();
        }
    }
}
