/*
 * Turns an id into (999999 minus id mod 1000000), padded to six digits, followed by its check
 * digit; id 42 gives 9999572.
 */
namespace WELSAREX.Web.SelfHosted.Services;


public static class KimHelper
{
    public static string GetKimNumberById(int id)
    {
        int fixedKimNumber = 999999;
        string kimNumber = $"{fixedKimNumber - (id % 1000000):000000}";
        return $"{kimNumber}{EanService.CalculateChecksum7Digits(kimNumber)}";
    }
}
