using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

/**************************************************************************/
namespace CEHTDLibrary
{
   public class DradaRiaHTDLibrary
   {
      public struct ClientListNode
      {
         public bool Connected;        // 접속 상태
         public bool newAdded;         // 신규 추가 플랙
         public string ipAddress;      // 클라이언트 IP 주소
         public string deviceName;     // 클라이언트 장치 이름
         public int wdCounter;         // Watch Dog 카운터
      }

      HtdNewCallHandler newCallHandler = null;                   // 새로운 콜을 동기화 시킬 델레게이트 변수
      HtdClientArrivalHandler clientArrivalHandler = null;       // 클라이언트가 접속됨을 알리는 델레게이트 변수
      HtdClientRemoveHandler clientRemoveHandler = null;         // 클라이언트가 접속해제됨을 알리는 델레게이트 변수

      public event HtdNewCallHandler      OnNewCall         // 외부에서 접속되는 콜이 있을때 이벤트의 델레게이트 처리
      {  add     { HtdNewCallHandler PrevVal, newVal;       // 이벤트 핸들러 연결
                   do { newVal = PrevVal = newCallHandler;
                        newVal += value;                    // 외부에서 수신된 이벤트 핸들러를 추가
                   } while (System.Threading.Interlocked.CompareExchange<HtdNewCallHandler>(
                           ref newCallHandler, newVal, PrevVal) != PrevVal);
                }
         remove  { HtdNewCallHandler PrevVal, newVal;       // 이벤트 핸들러 해제
                   do { newVal = PrevVal = newCallHandler;
                        newVal -= value;
                   } while (System.Threading.Interlocked.CompareExchange<HtdNewCallHandler>(
                           ref newCallHandler, newVal, PrevVal) != PrevVal);
                }
      }

      public event HtdClientArrivalHandler OnClientArrival  // 외부에서 접속되는 클라이언트가 있을때 이벤트의 델레게이트 처리
      {
         add
         { // 새로운 이벤트 핸들러를 전달받아서 처리합니다.
            HtdClientArrivalHandler PrevVal, newVal;     // 이벤트 핸들러 연결
            do
            {
               newVal = PrevVal = clientArrivalHandler;
               // 새로운 이벤트 핸들러를 추가합니다.
               newVal += value;
            } while (System.Threading.Interlocked.CompareExchange<HtdClientArrivalHandler>(
                    ref clientArrivalHandler, newVal, PrevVal) != PrevVal);
         }
         remove
         { // 이벤트 핸들러 제거
            HtdClientArrivalHandler PrevVal, newVal;      // 이벤트 핸들러 해제
            do
            {
               newVal = PrevVal = clientArrivalHandler;
               // 이벤트 핸들러를 제거합니다.
               newVal -= value;
            } while (System.Threading.Interlocked.CompareExchange<HtdClientArrivalHandler>(
                    ref clientArrivalHandler, newVal, PrevVal) != PrevVal);
         }
      }

      public event HtdClientRemoveHandler OnClientRemove    // 외부에서 접속해제되는 클라이언트가 있을때 이벤트의 델레게이트 처리
      {
         add
         { // 새로운 이벤트 핸들러를 전달받아서 처리합니다.
            HtdClientRemoveHandler PrevVal, newVal;       // 이벤트 핸들러 연결
            do
            {
               newVal = PrevVal = clientRemoveHandler;
               // 새로운 이벤트 핸들러를 추가합니다.
               newVal += value;
            } while (System.Threading.Interlocked.CompareExchange<HtdClientRemoveHandler>(
                    ref clientRemoveHandler, newVal, PrevVal) != PrevVal);
         }
         remove
         { // 이벤트 핸들러 제거
            HtdClientRemoveHandler PrevVal, newVal;       // 이벤트 핸들러 해제
            do
            {
               newVal = PrevVal = clientRemoveHandler;
               // 이벤트 핸들러를 제거합니다.
               newVal -= value;
            } while (System.Threading.Interlocked.CompareExchange<HtdClientRemoveHandler>(
                    ref clientRemoveHandler, newVal, PrevVal) != PrevVal);
         }
      }

      private HttpListener _listener = new HttpListener();

      Func<HttpListenerRequest, string> _responderMethod;

      public ClientListNode[] ClientList = new ClientListNode[8];
      public int clientCounts = 0;
      private int clientTimeOut = 120;

      public void InitLibrary()
      {
        for (int i = 0; i < ClientList.Length; i++)
        {
          ClientList[i].deviceName = "";
          ClientList[i].ipAddress = "";
          ClientList[i].wdCounter = 0;
          ClientList[i].newAdded = false;
          ClientList[i].Connected = false;
        }
      }

      public void SetHTDListener(int SocketNum)
      {
         if (!HttpListener.IsSupported)
         {  // 에러가 발생하면 예외사항을 발생시킴
            throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");
         }

         // 에러가 없으면 초기화 설정

         _listener.Prefixes.Clear();
         LoadListenerPrefixes(SocketNum);

         _listener.Prefixes.Add("http://localhost:" + SocketNum + "/");

         _responderMethod = ACLSendResponse;

         _listener.Start();
      }

      public void LoadListenerPrefixes(int SocketNum)
      {  // 라우터의 Inner IP 가 있을수 있기 때문에 장치가 가지고 있는 모든 IPV4 IP의 소켓을 열어줌
         string strHostName = Dns.GetHostName();      // 현재 기기의 이름을 문자열에 저장
         IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);  // 현재 기기의 IP 정보가 모두 포함된 엔트리 정보를 ipEntry 변수에 저장
         IPAddress[] addr = ipEntry.AddressList;            // 추출된 IP 정보(IPV4, IPV6)를 addr 어레이에 저장

         for (int i = 0; i < addr.Length; i++)                 // IP 주소 수와 같음
         {
            Debug.WriteLine("IP Address {0}: {1} ",              // IP의 번호로 출력
                    i, addr[i].ToString() + ":" + SocketNum);            // IP의 주소 출력

            if (addr[i].AddressFamily == AddressFamily.InterNetwork)   // IPV4 이면
            {
               if (!_listener.Prefixes.Contains("http://" +
                           addr[i].ToString() + ":" + SocketNum + "/"))
               {  // 프리픽스(웹 프로토콜)에 "http://192.168.100.1:8080/ 이 없다면 이 주소를 프리픽스에 추가한다.
                  _listener.Prefixes.Add("http://" +
                           addr[i].ToString() + ":" + SocketNum + "/");
               }
            }
         }
      }

      public void Run()
      {
         ThreadPool.QueueUserWorkItem((o) =>
         {
            try
            {
               while (_listener.IsListening)
               {
                  ThreadPool.QueueUserWorkItem((c) =>
                     {
                        var ctx = c as HttpListenerContext;
                        try
                        {
                           if (ctx == null)
                              return;
                           var rstr = _responderMethod(ctx.Request);
                           var buf = System.Text.Encoding.UTF8.GetBytes(rstr);
                           ctx.Response.ContentLength64 = buf.Length;
                           ctx.Response.OutputStream.Write(buf, 0, buf.Length);
                        }
                        catch
                        {  // suppress any exceptions 
                        }
                        finally
                        {  // always close the stream
                           if (ctx != null)
                              ctx.Response.OutputStream.Close();
                        }
                     }, _listener.GetContext());
               }
            }
            catch (Exception)
            { // suppress any exceptions
            }
         });
      }
      
      public void BoundToNewAddress(int socketNum)
      {
            LoadListenerPrefixes(socketNum);
            Run();
      }

      public void Stop()
      {
         _listener.Stop();
         _listener.Close();
      }

      public string ACLSendResponse(HttpListenerRequest request)
      {
         string CALLEE = "";                                 // 콜을 수신한 장치 구분
         string CALLER = "";                                 // HTD가 수신한 전화번호
         // 응답 메시지 값을 구성한다.
         string returnVal = string.Format("<html><body>NAK-{0}<br/>USE METHOD : http://xxx.xxx.xxx.xxx:8080/HALO</body></html>", DateTime.Now);

         string newmessage = request.Url.ToString();
         Debug.WriteLine("REQUEST : " + newmessage);

         if (newmessage.Contains("/HALO"))
         {  // /HALO 리퀘스트가 수신되는 경우 (HALO는 웹 어플레케이션 리소스 경로의 별도 지정 없이 IP만으로 접속 시에 리퀘스트 하는 값)
            returnVal = string.Format("<html><body>ACK-{0}<br/>WELLCOME TO EASYHOST</body></html>", DateTime.Now);
         }
         else if (newmessage.Contains("/TESTCONN"))
         {  // /TESTCONN 리퀘스트가 수신되는 경우
            if (RefreshClientList(request))
               returnVal = string.Format("ACK-{0}", DateTime.Now);
         }
         else if (newmessage.Contains("/NEWCALL"))
         {  // /NEWCALL 리퀘스트가 수신되는 경우 (리퀘스트에서 관리자 이동단말기의 전화번호 획득)
            if (RefreshClientList(request))
            {
            // 클라이언트 연결을 확인하고 CallerNumber를 빼내서 변수에 대입
            newmessage += "                                  ";
            if (newmessage.IndexOf("&CALLER=") > 0)
               CALLER = newmessage.Substring(newmessage.IndexOf("&CALLER=") + 8).Trim();
            if (CALLER.Contains("&"))
               CALLER = CALLER.Substring(0, CALLER.IndexOf("&")).Trim();
            // 응답 메시지 값을 구성한다.
            returnVal = string.Format("ACK-{0}<br/>", DateTime.Now);
            string tmpAddress = request.RemoteEndPoint.Address.ToString();

            String regYear = DateTime.Now.ToString("yyyy");
            String regMonth = DateTime.Now.ToString("MM");
            String regDay = DateTime.Now.ToString("dd");
            String regHour = DateTime.Now.ToString("HH");
            String regMinute = DateTime.Now.ToString("mm");

            String CallIdentification = System.Guid.NewGuid().ToString();
            CALLEE = "HTD";
            if (newCallHandler != null) newCallHandler(CALLEE, CALLER, tmpAddress, CallIdentification, 'H', regYear, regMonth, regDay, regHour, regMinute);
            }
         }
         return returnVal;
      }

      #region 접속 단말 리스트에 신규 접속 단말기 리프레쉬
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      bool
      RefreshClientList(HttpListenerRequest request)

      {
         bool retValue = false;
         int usedEntries = 0;
         int clientIndex = 0;
         string deviceName = "";

         string newmessage = request.Url.ToString();

         clientIndex = -1;                                                           // 신규 IP 는 리스트 테이블에 없음
         for (int i = 0; i < ClientList.Length; i++)                                 // 모든 테이블(8EA)을 대상으로
         {
            if (ClientList[i].ipAddress == request.RemoteEndPoint.Address.ToString())// 리스트에 IP 가 있는지 확인
               clientIndex = i;                                                    // 있으면 위치 저장
            if (ClientList[i].ipAddress != "")                                    // 테이블 좌표에 IP 가 있으면
               usedEntries++;                                                    // 사용중인 테이블 수 증가
         }
         if (clientIndex >= 0)                                                              // 리스트 테이블에 IP 또는 Host 주소가 있음
         {
            if (ClientList[clientIndex].wdCounter == 0)                          // 리스트 테이블에 WatchDogCounter 가 0 이면
               ClientList[clientIndex].newAdded = true;                         // 신규추가 플랙 설정
            ClientList[clientIndex].wdCounter = clientTimeOut;    // 리스트 테이블의 Watch Dog 초기화
            ClientList[clientIndex].Connected = true;             // 리스트 테이블의 상태 접속으로 리프레쉬
            retValue = true;
         }
         else                                                                        // 신규 IP와 Host 주소임
         {
            if (usedEntries >= ClientList.Length)                                  // 리스트 테이블에 빈 섹션이 없으면
               return false;                                                         // 신규 등록하지 않음

            clientIndex = usedEntries;                                             // 리스트 테이블의 새로운 섹션으로 할당

            deviceName = "Android Client";
            if (newmessage.IndexOf("&DEVICE=") > 0)
            {
               deviceName = newmessage.Substring(newmessage.IndexOf("&DEVICE=") + 8).Trim();
               if (deviceName.Contains("&"))
                  deviceName = deviceName.Substring(0, deviceName.IndexOf("&")).Trim();
            }

            ClientList[clientIndex].ipAddress = request.RemoteEndPoint.Address.ToString(); // 리스트 테이블의 IP 주소 저장
            ClientList[clientIndex].deviceName = deviceName;
            ClientList[clientIndex].wdCounter = clientTimeOut;    // 리스트 테이블의 Watch Dog 초기화
            ClientList[clientIndex].Connected = true;             // 리스트 테이블의 상태 접속으로 리프레쉬
            ClientList[clientIndex].newAdded = true;
            retValue = true;
         }

         clientCounts = 0;
         for (int i = 0; i < ClientList.Length; i++)                                 // 모든 테이블(8EA)을 대상으로
         {
            if (ClientList[i].ipAddress != "" && ClientList[i].ipAddress != null)                              // 리스트에 IP 가 있는지 확인
                clientCounts++;                                                   // 있으면 클라이언트 수 증가
         }

         return retValue;
      }
      #endregion 접속 단말 리스트에 신규 접속 단말기 리프레쉬

      #region 클라이언트 리스트 접속 상태 체크(1초마다 웹메서드 서비스에서 호출)
      public void CheckClientConnections()
      {
         clientCounts = 0;
         for (int i = 0; i < ClientList.Length; i++)                                 // 모든 테이블(8EA)을 대상으로
         {
            if (ClientList[i].ipAddress != "" && ClientList[i].ipAddress != null)                              // 리스트에 IP 가 있는지 확인
            {
               clientCounts++;

               if (ClientList[i].Connected)                                          // 리스트 테이블의 상태가 접속 상태이면
               {
                  if (ClientList[i].wdCounter > 0)                                   // Watch Dog 가 0 보다 크다면
                     ClientList[i].wdCounter--;                                     // Watch Dog 를 1 감소

                  if (ClientList[i].wdCounter == 0)                                  // Watch Dog 카운터가 0이 되었다면
                  {
                     ClientList[i].Connected = false;                                // 리스트 테이블의 상태 접속끊김으로 리프레쉬
                     if (clientRemoveHandler != null) clientRemoveHandler();         // 클라이언트가 접속 해제되었음을 콜
                  }
                  if (ClientList[i].newAdded)                                        // 리스트 테이블에 신규 추가(최초) 되었다면
                  {
                     ClientList[i].newAdded = false;                                 // 신규추가 플랙 해제
                     if (clientArrivalHandler != null) clientArrivalHandler();       // 새로운 클라이언트가 연결되었음을 콜
                  }
               }
            }
         }
      }
      #endregion 클라이언트 리스트 접속 상태 체크(1초마다 웹메서드 서비스에서 호출)
   }

   #region 델레게이트 정의
   public delegate void HtdNewCallHandler(
    string DeviceSerial,// 콜을 수신한 장치 구분
    string Caller,      // 전화하는 사람 전화번호
    string Callee,      // 콜을 전달한 클라이언트의 IP
    string CallId,      // 전화의 식별 번호
    char Port,          // 항상 'H'
    string Year,        // 전화 걸린 시간 년
    string Month,       // 전화 걸린 시간 월
    string Day,         // 전화 걸린 시간 일
    string Hour,        // 전화 걸린 시간 시
    string Minute)      // 전화 걸린 시간 분
   ;  // 전화가 들어왔을 때 이벤트의 델레게이트

   public delegate void HtdClientArrivalHandler();         // 클라이언트가 새로 접속했을 때 이벤트의 델레게이트

   public delegate void HtdClientRemoveHandler();          // 클라이언트의 접속이 해제되었을 떼 이벤트의 델레게이트
   #endregion
}
