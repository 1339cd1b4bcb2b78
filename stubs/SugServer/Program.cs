// 平台下拉联想服务的本机替身（stand-in）：按自带的 phrases.txt 回答 /sug 查询。
// 启动：dotnet run --project stubs/SugServer -- --urls http://127.0.0.1:5080 [--block-after N]
TitleOpt.Stubs.SugServer.SugApp.Build(args).Run();
