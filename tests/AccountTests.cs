// Jobs A1-A10: start and accounts.
using Managers;
using UnityEngine;
using Xunit;

public class AccountTests : VenueTest
{
    [Fact]
    public void FirstLaunchShowsTheRecommendedSpecsThenSignIn()
    {
        Launch("RecommendedSpecs");
        Click("ContinueButton");
        Engine.Steps(2);
        Assert.Equal("SignInScene", ActiveScene);
    }

    [Fact]
    public void KnownKeyReachesStaging()
    {
        SignIn("MEMBER-KEY-1");
        Assert.Equal("Welcome back!", Toast);
        Assert.Equal("Alex", FirebaseManager.instance.userInfoManager.GetFirstName());
    }
}
