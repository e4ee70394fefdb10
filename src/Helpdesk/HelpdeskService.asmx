<%@ WebService Language="C#" Class="HelpdeskService" %>
