<%-- Stand-in for the filter's TURing image page, which the installer copies into the site. --%>
<%@ Page Language="C#" %>
