// Starts one of the stand-ins for the parts that can't be had here:
//   card DIR               the two signing cards, in pcscd's virtual reader (vsmartcard-vpcd)
//   signserver PORT        the remote signing server, on 127.0.0.1
//   api PORT SECRET        the shop's article API, on 127.0.0.1
switch (args[0])
{
    case "card":
        StandIns.Card.Run(args[1]);
        break;
    case "signserver":
        StandIns.SignServer.Run(int.Parse(args[1]));
        break;
    case "api":
        StandIns.ArticleApi.Run(int.Parse(args[1]), args[2]);
        break;
}
