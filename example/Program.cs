// The engine's part: loads the scene's managers, opens the shop and presses the dialog's button.
// Usage: <ShopProduct> <yes|no> [consume]
using System;
using UnityEngine;

GameManager game = new GameObject().AddComponent<GameManager>();
game.carDatas = new[]
{
    new CarData { name = "Miami Coupe", unlocked = true },
    new CarData { name = "Beach Buggy" },
    new CarData { name = "Police Cruiser" },
};
new GameObject().AddComponent<GuiManager>();

PaymentManager.Init();
var product = Enum.Parse<PaymentManager.ShopProduct>(args[0]);
if (args.Length > 2 && args[2] == "consume")
{
    PaymentManager.Consume(product);
}
else
{
    PaymentManager.Purchase(product);
}
AndroidDialog.Press(args[1] == "yes" ? AndroidDialogResult.YES : AndroidDialogResult.NO);
Console.WriteLine("Time.timeScale: " + Time.timeScale);
