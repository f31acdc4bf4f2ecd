/*
 * NotReady is 0, WrongConnection is 1 and CompleteOk is 255, which leaves the values 2 to 254
 * unnamed.
 */
namespace ARM.MailService.UPPD2
{
    public enum UPPD2Results { NotReady = 0, WrongConnection = 1, CompleteOk = 255 };
}
